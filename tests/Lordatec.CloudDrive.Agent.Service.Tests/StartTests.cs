/*
 * Starts the built service as a separate dotnet process in a temporary content root, with its
 * settings copied from the project and rewritten to point at temporary folders and a local sign-in
 * server, and shares that process across StartTests as a class fixture. InitializeAsync learns the
 * service's HTTPS address from its "Now listening on" log line. StartSignInAsync brings up a
 * minimal OpenID Connect provider on a port chosen up front and records the query of each
 * authorize request. One test fetches the host page and every asset it references; the other
 * drives a browser from the setup page to the sign-in redirect.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

/// <summary>
/// The service started as `dotnet run` starts it here: its own program in Development, with the
/// local settings (the VistaSoft folders and the sign-in pointed at the test's own), the
/// certificate and the dd-* elements stand-in that stubs/ provides. The sign-in answers only once
/// StartSignInAsync is called.
/// </summary>
public sealed class RunningService : IAsyncLifetime
{
    /// <summary>
    /// Each fixture gets its own temporary folder as the service's working directory and content
    /// root; DisposeAsync deletes it recursively.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("service-").FullName;
    private readonly VistaSoftLayout _vistaSoft = new();
    /// <summary>
    /// Collects stdout and stderr of the service; the output handlers run on other threads, so
    /// every access locks it.
    /// </summary>
    private readonly StringBuilder _output = new();
    private Process? _process;
    /// <summary>
    /// Null until StartSignInAsync runs, and DisposeAsync skips it then.
    /// </summary>
    private WebApplication? _signIn;

    public Uri Url { get; private set; } = null!;

    /// <summary>
    /// The port is picked once, at construction, so the service's settings can carry the address
    /// before anything listens on it.
    /// </summary>
    public Uri SignInUrl { get; } = new($"http://127.0.0.1:{FreePort()}/");

    /// <summary>
    /// The query of each authorize request the sign-in received.
    /// </summary>
    public List<Dictionary<string, string>> AuthorizeRequests { get; } = [];

    public async Task InitializeAsync()
    {
        // CallerFilePath gives this source file's compile-time folder, and the loop climbs until a
        // folder holds the solution file.
        var repository = SourceFolder();
        while (!File.Exists(Path.Combine(repository, "Lordatec.CloudDrive.sln")))
            repository = Path.GetDirectoryName(repository)!;
        // RunAsync throws with a script's output on a non-zero exit, so the service never starts
        // without the certificate and the elements script.
        await RunAsync("bash", Path.Combine(repository, "stubs", "make-cert.sh"));
        await RunAsync("bash", Path.Combine(repository, "stubs", "dd-elements", "copy.sh"));

        var project = Path.Combine(repository, "Lordatec.CloudDrive.Agent.Service");
        File.Copy(Path.Combine(project, "appsettings.json"), Path.Combine(_root, "appsettings.json"));
        var local = JsonNode.Parse(await File.ReadAllTextAsync(Path.Combine(project, "appsettings.local.json")))!;
        // Each of these nodes must already exist in the project's local settings file, or the
        // null-forgiving access throws.
        local["VistaSoft"]!["InstallPath"] = _vistaSoft.InstallPath;
        local["VistaSoft"]!["DataPath"] = Directory.CreateDirectory(Path.Combine(_root, "ProgramData")).FullName;
        // With port 5123, SignInUrl ends in ":5123/" while the setting ends in ":5123", without
        // the trailing slash.
        local["LordatecId"]!["Url"] = SignInUrl.ToString().TrimEnd('/');
        local["LordatecLogging"]!["ConsoleEnabled"] = true;
        await File.WriteAllTextAsync(Path.Combine(_root, "appsettings.local.json"), local.ToJsonString());

        // Runs the service dll found in the test output folder; the working directory and
        // --contentRoot both name the temporary folder, so the rewritten settings are the ones
        // read.
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = _root, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Lordatec.CloudDrive.Agent.Service.dll"));
        start.ArgumentList.Add("--contentRoot=" + _root);
        start.Environment["ASPNETCORE_ENVIRONMENT"] = "Development";
        _process = Process.Start(start)!;
        // Completed by the first matching line; TrySetResult ignores later matches.
        var listening = new TaskCompletionSource<Uri>();
        void Read(object _, DataReceivedEventArgs line)
        {
            // line.Data is null when a stream closes, and AppendLine then adds just a line break.
            lock (_output)
                _output.AppendLine(line.Data);
            // Only an https address is captured; a line announcing an http listener doesn't match.
            var match = Regex.Match(line.Data ?? "", @"Now listening on: (https://\S+)");
            if (match.Success)
                listening.TrySetResult(new Uri(match.Groups[1].Value));
        }
        _process.OutputDataReceived += Read;
        _process.ErrorDataReceived += Read;
        // Reading begins only after both handlers are attached, so no early line is lost.
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();

        // Whichever comes first decides: the listening line, the process exiting, or two minutes
        // passing. Exit and timeout both kill the process tree and throw with all output so far.
        var started = await Task.WhenAny(listening.Task, _process.WaitForExitAsync(), Task.Delay(TimeSpan.FromMinutes(2)));
        if (started != listening.Task)
        {
            _process.Kill(entireProcessTree: true);
            throw new InvalidOperationException("The service did not start:\n" + Output);
        }
        Url = await listening.Task;
    }

    public string Output
    {
        get
        {
            lock (_output)
                return _output.ToString();
        }
    }

    /// <summary>
    /// An ID provider on SignInUrl that publishes its endpoints and takes the authorize requests.
    /// </summary>
    public async Task StartSignInAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(SignInUrl.ToString());
        _signIn = builder.Build();
        var issuer = SignInUrl.ToString().TrimEnd('/');
        // The discovery document names every endpoint under the issuer, but only /jwks and
        // /authorize are mapped, so the others answer 404.
        _signIn.MapGet("/.well-known/openid-configuration", () => Results.Json(new
        {
            issuer, authorization_endpoint = issuer + "/authorize", token_endpoint = issuer + "/token", jwks_uri = issuer + "/jwks",
            end_session_endpoint = issuer + "/end-session"
        }));
        _signIn.MapGet("/jwks", () => Results.Json(new { keys = Array.Empty<object>() }));
        _signIn.MapGet("/authorize", (HttpRequest request) =>
        {
            // Requests arrive on server threads, hence the lock; a repeated query key becomes one
            // comma-joined value through StringValues.ToString.
            lock (AuthorizeRequests)
                AuthorizeRequests.Add(request.Query.ToDictionary(q => q.Key, q => q.Value.ToString()));
            // A plain page lets the browser's navigation end on the authorize URL.
            return Results.Content("<h1>Sign in</h1>", "text/html");
        });
        await _signIn.StartAsync();
    }

    public async Task DisposeAsync()
    {
        // Waiting for the exit before deleting the folder ensures the process no longer runs from
        // it.
        if (_process is { HasExited: false })
        {
            _process.Kill(entireProcessTree: true);
            await _process.WaitForExitAsync();
        }
        if (_signIn != null)
            await _signIn.DisposeAsync();
        _vistaSoft.Dispose();
        Directory.Delete(_root, true);
    }

    private static string SourceFolder([CallerFilePath] string file = "") => Path.GetDirectoryName(file)!;

    /// <summary>
    /// Binding to port 0 lets the OS choose a free loopback port, which is released at once for the
    /// sign-in host to bind later.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static async Task RunAsync(string file, string argument)
    {
        using var process = Process.Start(new ProcessStartInfo(file, [argument]) { RedirectStandardOutput = true, RedirectStandardError = true })!;
        // Both streams are drained while waiting, so a script that writes a lot can't stall on a
        // full pipe.
        var output = process.StandardOutput.ReadToEndAsync();
        var errors = process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();
        if (process.ExitCode != 0)
            throw new InvalidOperationException($"{argument} failed:\n{await output}{await errors}");
    }
}

public sealed class StartTests(RunningService service) : IClassFixture<RunningService>
{
    [Fact]
    public async Task HostPageComesOverHttpsWithAllItLoads()
    {
        // The certificate is one this machine trusts, so the default validation applies.
        using var http = new HttpClient { BaseAddress = service.Url };

        // A route of the app, not a page: the fallback serves the host page for it.
        var page = await http.GetStringAsync("setup");

        Assert.Contains("<!--Blazor:{\"type\":\"server\"", page);
        // Every src and href value except "/" is collected; relative paths resolve against the
        // service's URL.
        var assets = Regex.Matches(page, "(?:src|href)=\"([^\"]+)\"").Select(m => m.Groups[1].Value).Where(a => a != "/").ToList();
        Assert.Contains("_framework/blazor.server.js", assets);
        Assert.Contains("_content/Lordatec.Framework.Presentation.Razor/lordatec.js", assets);
        Assert.Contains("dd-elements.js", assets);
        foreach (var asset in assets)
            Assert.True((await http.GetAsync(asset)).IsSuccessStatusCode, asset);
    }

    [ChromiumFact]
    public async Task SetupPageLinkButtonStartsTheSignIn()
    {
        await using var browser = await Chromium.StartAsync();
        await browser.NavigateAsync(service.Url.ToString());

        // An agent that isn't linked lands on the setup page. The sign-in can't be reached yet, so
        // the page offers the button that prepares it on the server.
        await browser.WaitForAsync("document.querySelector('dd-button[primary]')?.textContent.trim()");
        Assert.Equal("/setup", (string?)await browser.EvaluateAsync("location.pathname"));

        // Started only now, so the page was first rendered while nothing listened on the sign-in
        // address.
        await service.StartSignInAsync();
        await browser.ClickAsync("dd-button[primary]");

        // SignInUrl already ends in a slash, so the prefix is the sign-in address followed
        // directly by "authorize".
        await browser.WaitForAsync($"location.href.startsWith('{service.SignInUrl}authorize')");
        var authorize = Assert.Single(service.AuthorizeRequests);
        Assert.Equal("vistasoft-cloud-drive-agent", authorize["client_id"]);
        // The redirect leads back to the service: its URL followed by sso-complete.
        Assert.Equal(new Uri(service.Url, "sso-complete").ToString(), authorize["redirect_uri"]);
        Assert.Equal("code", authorize["response_type"]);
    }
}
