/*
 * Builds a BrowserFile from a JS file record by reading its file, name, path, size, type and
 * lastModified properties. Producing an object URL is deferred into a delegate that calls a JS
 * function with the file reference only when it is invoked.
 */
using Microsoft.JSInterop;

namespace Lordatec.Framework.Presentation.Razor;

internal static class BrowserFileInfo
{
    public static async Task<BrowserFile> GetBrowserFile
    (
        IJSObjectReference jsFileInfo,
        IJSRuntime jsRuntime
    )
    {
        // An in-process reference lets every property be read synchronously, with no awaited
        // interop call. Otherwise each property is awaited in turn, in the same order.
        if (jsFileInfo is IJSInProcessObjectReference jsFileInfoSync)
        {
            var jsFile = jsFileInfoSync.GetValue<IJSObjectReference>("file");
            return new BrowserFile
            (
                jsFile,
                jsFileInfoSync.GetValue<string>("name"),
                jsFileInfoSync.GetValue<string>("path"),
                jsFileInfoSync.GetValue<long>("size"),
                jsFileInfoSync.GetValue<string>("type"),
                jsFileInfoSync.GetValue<long>("lastModified"),
                () => jsRuntime.InvokeAsync<string>("lordatecReadFileAsObjectUrl", jsFile)
            );
        }
        else
        {
            var jsFile = await jsFileInfo.GetValueAsync<IJSObjectReference>("file");
            return new BrowserFile
            (
                jsFile,
                await jsFileInfo.GetValueAsync<string>("name"),
                await jsFileInfo.GetValueAsync<string>("path"),
                await jsFileInfo.GetValueAsync<long>("size"),
                await jsFileInfo.GetValueAsync<string>("type"),
                await jsFileInfo.GetValueAsync<long>("lastModified"),
                () => jsRuntime.InvokeAsync<string>("lordatecReadFileAsObjectUrl", jsFile)
            );
        }
    }
}
