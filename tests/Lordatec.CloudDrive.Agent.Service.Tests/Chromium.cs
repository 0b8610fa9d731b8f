using System.Diagnostics;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

/// <summary>
/// A fact that needs Debian's chromium (.ci/run installs it); skipped where it is missing.
/// </summary>
public sealed class ChromiumFactAttribute : FactAttribute
{
    public ChromiumFactAttribute()
    {
        if (!File.Exists(Chromium.ExecutablePath))
            Skip = $"{Chromium.ExecutablePath} is missing (apt-get install chromium)";
    }
}

/// <summary>
/// Headless Chromium driven over the DevTools protocol: one page, navigated, read with script and
/// clicked with the mouse as a user clicks.
/// </summary>
internal sealed class Chromium : IAsyncDisposable
{
    public const string ExecutablePath = "/usr/bin/chromium";

    private readonly Process _process;
    private readonly string _profile;
    private readonly ClientWebSocket _socket = new();
    private int _lastId;

    private Chromium(Process process, string profile)
    {
        _process = process;
        _profile = profile;
    }

    public static async Task<Chromium> StartAsync()
    {
        var profile = Directory.CreateTempSubdirectory("chromium-").FullName;
        var start = new ProcessStartInfo(ExecutablePath) { RedirectStandardError = true };
        foreach (var arg in new[] { "--headless", "--no-sandbox", "--disable-gpu", "--disable-quic", "--no-first-run",
                     "--disable-background-networking", "--disable-component-update", "--disable-sync",
                     "--ignore-certificate-errors", "--remote-debugging-port=0", "--user-data-dir=" + profile, "about:blank" })
            start.ArgumentList.Add(arg);
        var chromium = new Chromium(Process.Start(start)!, profile);

        // "DevTools listening on ws://127.0.0.1:<port>/devtools/browser/<id>"
        string? line;
        while ((line = await chromium._process.StandardError.ReadLineAsync()) != null && !line.StartsWith("DevTools listening on "))
        { }
        var browser = new Uri(line?["DevTools listening on ".Length..] ?? throw new InvalidOperationException("chromium did not start"));
        _ = chromium._process.StandardError.BaseStream.CopyToAsync(Stream.Null);
        using var http = new HttpClient();
        var targets = JsonNode.Parse(await http.GetStringAsync($"http://{browser.Authority}/json/list"))!.AsArray();
        var page = targets.First(t => (string?)t!["type"] == "page")!;
        await chromium._socket.ConnectAsync(new Uri((string)page["webSocketDebuggerUrl"]!), CancellationToken.None);
        return chromium;
    }

    public Task NavigateAsync(string url) => SendAsync("Page.navigate", new JsonObject { ["url"] = url });

    /// <summary>
    /// The value of the script (an expression, awaited when it is a promise).
    /// </summary>
    public async Task<JsonNode?> EvaluateAsync(string expression)
    {
        var result = await SendAsync("Runtime.evaluate", new JsonObject
        {
            ["expression"] = expression, ["awaitPromise"] = true, ["returnByValue"] = true
        });
        return result["result"]?["value"];
    }

    /// <summary>
    /// Waits until the script gives a value other than null, false or "".
    /// </summary>
    public async Task<JsonNode> WaitForAsync(string expression, TimeSpan? timeout = null)
    {
        var until = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(30));
        while (true)
        {
            // While the page navigates, a script may find no context to run in.
            var value = await EvaluateAsync(expression).ContinueWith(t => t.IsCompletedSuccessfully ? t.Result : null);
            if (value != null && value.ToJsonString() is not ("false" or "\"\""))
                return value;
            if (DateTime.UtcNow > until)
                throw new TimeoutException($"Timed out waiting for {expression} (page: {await EvaluateAsync("location.href")})");
            await Task.Delay(200);
        }
    }

    /// <summary>
    /// Presses and releases the left mouse button in the middle of the first element the selector
    /// finds.
    /// </summary>
    public async Task ClickAsync(string selector)
    {
        var center = await WaitForAsync(
            $"(() => {{ const r = document.querySelector({JsonSerializer.Serialize(selector)})?.getBoundingClientRect(); return r && r.width ? [r.x + r.width / 2, r.y + r.height / 2] : null; }})()");
        foreach (var type in new[] { "mousePressed", "mouseReleased" })
        {
            await SendAsync("Input.dispatchMouseEvent", new JsonObject
            {
                ["type"] = type, ["x"] = (double)center[0]!, ["y"] = (double)center[1]!, ["button"] = "left", ["clickCount"] = 1
            });
        }
    }

    private async Task<JsonNode> SendAsync(string method, JsonObject parameters)
    {
        var id = ++_lastId;
        var message = new JsonObject { ["id"] = id, ["method"] = method, ["params"] = parameters };
        await _socket.SendAsync(Encoding.UTF8.GetBytes(message.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None);

        var buffer = new byte[1 << 16];
        while (true)
        {
            using var received = new MemoryStream();
            WebSocketReceiveResult part;
            do
            {
                part = await _socket.ReceiveAsync(buffer, CancellationToken.None);
                received.Write(buffer, 0, part.Count);
            } while (!part.EndOfMessage);

            // Events and answers to earlier calls are passed over.
            var answer = JsonNode.Parse(received.ToArray())!;
            if ((int?)answer["id"] != id)
                continue;
            if (answer["error"] != null)
                throw new InvalidOperationException($"{method}: {answer["error"]!.ToJsonString()}");
            return answer["result"]!;
        }
    }

    public async ValueTask DisposeAsync()
    {
        _socket.Dispose();
        _process.Kill(entireProcessTree: true);
        await _process.WaitForExitAsync();
        _process.Dispose();
        Directory.Delete(_profile, true);
    }
}
