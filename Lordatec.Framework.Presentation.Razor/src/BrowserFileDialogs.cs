/*
 * Asks a browser-side picker function for files and turns each returned JS record into a
 * BrowserFile, returning null when the function yields no list. Each record is fetched by index
 * and read through BrowserFileInfo, then released. The list reference is disposed when the method
 * ends.
 */
using Lordatec.Framework.Presentation.Dialogs;
using Microsoft.JSInterop;

namespace Lordatec.Framework.Presentation.Razor;

/// <inheritdoc cref="IShowBrowserFileDialogs" />
public sealed class BrowserFileDialogs : IShowBrowserFileDialogs
{
    private readonly IJSRuntime _jsRuntime;

    /// <summary>
    /// Creates a new instance using the specified JS runtime.
    /// </summary>
    /// <param name="jsRuntime">The JS runtime.</param>
    public BrowserFileDialogs(IJSRuntime jsRuntime)
    {
        _jsRuntime = jsRuntime;
    }

    /// <inheritdoc />
    public async Task<BrowserFile[]?> ShowOpenFileDialog(IShowBrowserFileDialogs.OpenFileOptions options)
    {
        await using var jsFileInfos = await _jsRuntime.InvokeAsync<IJSObjectReference?>("lordatecShowOpenFilePicker", options);
        if (jsFileInfos is null)
        {
            return null;
        }

        var files = new List<BrowserFile>();
        var count = await jsFileInfos.GetValueAsync<int>("length");
        for (var i = 0; i < count; i++)
        {
            // Give the UI a chance to update
            await Task.Yield();

            // Each per-file reference is released in the finally block even if reading it throws.
            // The separate "file" reference read from it is handed to the BrowserFile and is not
            // disposed here.
            var jsFileInfo = await jsFileInfos.InvokeAsync<IJSObjectReference>("at", i);
            try
            {
                var file = await BrowserFileInfo.GetBrowserFile(jsFileInfo, _jsRuntime);
                files.Add(file);
            }
            finally
            {
                await jsFileInfo.DisposeAsync();
            }
        }

        return [.. files];
    }
}
