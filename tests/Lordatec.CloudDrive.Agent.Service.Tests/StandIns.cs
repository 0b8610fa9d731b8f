using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

/// <summary>
/// The sign-in and cloud stand-ins of stubs/, built and started as stubs/start.sh starts them, on
/// free loopback ports with their state in a folder of their own; VistaSoft layouts made by
/// stubs/VistaSoft/make-vistasoft.sh. Each test signs in as a user of its own (<see cref="NewUser"/>).
/// </summary>
public sealed class StandIns : IAsyncLifetime
{
    private const int Users = 16;

    private readonly string _root = Directory.CreateTempSubdirectory("stand-ins-").FullName;
    private readonly List<Process> _processes = [];
    /// <summary>
    /// Counter behind NewUser. Interlocked makes concurrent callers get distinct users.
    /// </summary>
    private int _lastUser;

    /// <summary>
    /// Ports are picked once, on construction. Cloud keeps a trailing slash so that relative paths
    /// such as "api/CheckVersion" append to it.
    /// </summary>
    public string SignIn { get; } = $"http://127.0.0.1:{FreePort()}";
    public string Cloud { get; } = $"http://127.0.0.1:{FreePort()}/";

    public async Task InitializeAsync()
    {
        // Users dentist0..15@example.com with a subscription, beside those of the stand-ins' settings.
        var users = Enumerable.Range(0, Users).SelectMany(i => new[]
        {
            $"--SignIn:Users:{i + 2}:Sub=test-{i}", $"--SignIn:Users:{i + 2}:Email=dentist{i}@example.com",
            $"--SignIn:Users:{i + 2}:Name=Dr. {i}", $"--SignIn:Users:{i + 2}:Password=test"
        });
        await Start("SignIn", SignIn + "/.well-known/openid-configuration",
                    [$"--urls={SignIn}", $"--SignIn:Url={SignIn}", $"--SignIn:DataPath={_root}/signin", .. users]);
        await Start("CloudServer", Cloud + "api/CheckVersion?appId=VistaSoftCloudDrive",
                    [$"--urls={Cloud.TrimEnd('/')}", $"--SignIn:Url={SignIn}", $"--Cloud:DataPath={_root}/cloud", "--Storage:Url=http://127.0.0.1:9",
                     "--Storage:Key=" + Convert.ToBase64String(new byte[32]),
                     .. Enumerable.Range(0, Users).Select(i => $"--Cloud:Subscriptions:dentist{i}@example.com=Active")]);
    }

    public string NewUser() => $"dentist{Interlocked.Increment(ref _lastUser) - 1}@example.com";

    /// <summary>
    /// The service on a VistaSoft layout, with the settings that start.sh prints for the stand-ins.
    /// </summary>
    internal ServiceHarness Service(string vistaSoft)
    {
        var service = new ServiceHarness(null, settings: new()
        {
            ["VistaSoft:InstallPath"] = vistaSoft + "/Program", ["VistaSoft:DataPath"] = vistaSoft + "/ProgramData",
            ["LordatecId:Url"] = SignIn, ["LordatecId:Params"] = "", ["LordatecId:ClientId"] = "vistasoft-cloud-drive-agent",
            ["LordatecId:AccountParams"] = "/account", ["LordatecPay:Url"] = Cloud,
            ["WebClient:ProvisionUrl"] = Cloud, ["WebClient:BackupUrl"] = Cloud, ["AutoUpdate:VersionApiUrl"] = Cloud,
        });
        // The source file provider is initialized before the harness is handed out.
        service.Get<VistaSoft.VistaSoftSourceFileProvider>().Initialize();
        return service;
    }

    /// <summary>
    /// A VistaSoft installation without images; options as make-vistasoft.sh takes them.
    /// </summary>
    public string VistaSoft(params string[] options)
    {
        // A fresh folder per call keeps the layouts of different tests apart.
        var root = Path.Combine(_root, "vistasoft-" + Guid.NewGuid().ToString("N"));
        // "--patients 0" comes before the caller's options, which are passed on unchanged.
        Run("bash", [Path.Combine(Repository(), "stubs", "VistaSoft", "make-vistasoft.sh"), "--root", root, "--patients", "0", .. options]);
        return root;
    }

    /// <summary>
    /// Signs in on the sign-in stand-in's form at the authorize URL, as the user does, and gives
    /// the address it sends the browser back to.
    /// </summary>
    public static async Task<string> SignInAsync(string authorizeUrl, string email)
    {
        // Redirects are not followed, so the 302 and its Location header can be read.
        using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        var form = await http.GetStringAsync(authorizeUrl);
        // Collects the form's hidden inputs, matched in exactly this attribute order, and
        // HTML-decodes their names and values. If two inputs shared a name, ToDictionary would
        // throw.
        var fields = Regex.Matches(form, "<input type=\"hidden\" name=\"([^\"]*)\" value=\"([^\"]*)\">")
                          .ToDictionary(m => WebUtility.HtmlDecode(m.Groups[1].Value), m => WebUtility.HtmlDecode(m.Groups[2].Value));
        fields["username"] = email;
        fields["password"] = "test";
        var response = await http.PostAsync(new Uri(new Uri(authorizeUrl), "authorize"), new FormUrlEncodedContent(fields));
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        return response.Headers.Location!.ToString();
    }

    /// <summary>
    /// The cloud stand-in's look at its accounts.
    /// </summary>
    public async Task<System.Text.Json.Nodes.JsonNode?> CloudAccount(string email)
    {
        using var http = new HttpClient();
        var accounts = System.Text.Json.Nodes.JsonNode.Parse(await http.GetStringAsync(Cloud))!.AsArray();
        return accounts.FirstOrDefault(a => (string?)a!["email"] == email);
    }

    private async Task Start(string name, string readyUrl, string[] args)
    {
        var project = Path.Combine(Repository(), "stubs", name, name + ".csproj");
        // All projects build into one artifacts folder. The DLL path below follows that folder's
        // bin/<name>/debug layout.
        Run("dotnet", ["build", project, "--artifacts-path", Path.Combine(_root, "artifacts"), "-v", "q", "-nologo"]);
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(_root, "artifacts", "bin", name, "debug", $"Lordatec.Stubs.{name}.dll"));
        args.ToList().ForEach(start.ArgumentList.Add);
        var process = Process.Start(start)!;
        _processes.Add(process);
        // Both output pipes are drained so that the child never blocks on a full pipe.
        _ = process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
        _ = process.StandardError.BaseStream.CopyToAsync(Stream.Null);

        using var http = new HttpClient();
        // Retries every 250 ms, at most 120 times (about 30 s). A failed status also throws
        // HttpRequestException and is retried. Once i reaches 120 or the process has exited, the
        // filter no longer matches and the exception leaves Start.
        for (var i = 0; ; i++)
        {
            try
            {
                (await http.GetAsync(readyUrl)).EnsureSuccessStatusCode();
                return;
            }
            catch (HttpRequestException) when (i < 120 && !process.HasExited)
            {
                await Task.Delay(250);
            }
        }
    }

    public async Task DisposeAsync()
    {
        foreach (var process in _processes)
        {
            // Each process tree is killed and awaited before the root is deleted.
            process.Kill(entireProcessTree: true);
            await process.WaitForExitAsync();
        }
        Directory.Delete(_root, true);
    }

    private static void Run(string file, string[] args)
    {
        using var process = Process.Start(new ProcessStartInfo(file, args) { RedirectStandardOutput = true, RedirectStandardError = true })!;
        // Both streams are read asynchronously before WaitForExit so that neither pipe fills and
        // stalls the child.
        var output = process.StandardOutput.ReadToEndAsync();
        var errors = process.StandardError.ReadToEndAsync();
        process.WaitForExit();
        if (process.ExitCode != 0)
            throw new InvalidOperationException($"{file} {string.Join(' ', args)} failed:\n{output.Result}{errors.Result}");
    }

    /// <summary>
    /// CallerFilePath supplies this source file's path. The loop walks up the folders until one
    /// holds the solution file.
    /// </summary>
    private static string Repository([CallerFilePath] string file = "")
    {
        var repository = Path.GetDirectoryName(file)!;
        while (!File.Exists(Path.Combine(repository, "Lordatec.CloudDrive.sln")))
            repository = Path.GetDirectoryName(repository)!;
        return repository;
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
