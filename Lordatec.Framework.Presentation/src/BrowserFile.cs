using System;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace Lordatec.Framework.Presentation;

/// <summary>
/// A browser file that is backed by a stateful JavaScript object.
/// </summary>
public sealed class BrowserFile : IAsyncDisposable
{
    /// <summary>
    /// holds onto file object in js.
    /// </summary>
    private readonly IAsyncDisposable _jsFile;

    private readonly Func<ValueTask<string>> _readAsObjectUrl;
    private bool _disposed;

    /// <summary>
    /// Creates a new <see cref="BrowserFile" /> instance.
    /// </summary>
    public BrowserFile(IAsyncDisposable jsFile, string name, string path, long size, string contentType,
        long lastModified, Func<ValueTask<string>> readAsObjectUrl)
    {
        _readAsObjectUrl = readAsObjectUrl;

        _jsFile = jsFile;
        Name = name;
        Path = path;
        Size = size;
        ContentType = contentType;
        // lastModified is milliseconds since the Unix epoch. DateTime keeps the UTC clock time
        // with Kind Unspecified and does not convert it to local time.
        LastModified = DateTimeOffset.FromUnixTimeMilliseconds(lastModified).DateTime;
    }

    /// <summary>
    /// The name of the selected file.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// The path of the selected file.
    /// </summary>
    public string Path { get; }

    /// <summary>
    /// Gets a reference to the underlying JavaScript object.
    /// </summary>
    public object JsFile
    {
        get
        {
            // The JS object is released by DisposeAsync, so the reference is not handed out after
            // that.
            Check.NotDisposed(_disposed, this);
            return _jsFile;
        }
    }

    /// <summary>
    /// The size in bytes of the selected file.
    /// </summary>
    public long Size { get; }

    /// <summary>
    /// The content type of the selected file.
    /// </summary>
    public string ContentType { get; }

    /// <summary>
    /// The last modified date of the file as a <see cref="DateTime" />.
    /// </summary>
    public DateTime LastModified { get; }

    /// <summary>
    /// Gets a URL representing the file's data.
    /// </summary>
    /// <returns>The URL.</returns>
    public ValueTask<string> ReadAsObjectUrl()
    {
        // The delegate may rely on the JS object, which is released after dispose.
        Check.NotDisposed(_disposed, this);
        return _readAsObjectUrl.Invoke();
    }

    /// <summary>
    /// Releases all resource used by the <see cref="BrowserFile" /> instance.
    /// </summary>
    /// <returns>A <see cref="ValueTask" /> that represents the asynchronous dispose operation.</returns>
    public ValueTask DisposeAsync()
    {
        // Repeated dispose calls are no-ops, so the JS object is released at most once.
        if (_disposed)
        {
            return ValueTask.CompletedTask;
        }

        // The flag is set before the release starts, so a second call made while the release is
        // still pending returns at once.
        _disposed = true;
        return _jsFile.DisposeAsync();
    }

    /// <inheritdoc />
    public override string ToString()
    {
        return Name;
    }
}
