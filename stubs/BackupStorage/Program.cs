// Stand-in for the Azure blob storage that holds the custom backups (restic repositories).
// Debian's restic is built without its Azure backend, so this stand-in speaks restic's REST
// backend protocol instead: one repository per container, reached as
//   rest:http://<account>:<escaped SAS token>@<host:port>/<container>/
// Each call is checked against the container SAS (Sas.cs) the cloud stand-in handed out, sent as
// the basic-auth password. Files live under Storage:DataPath/<account>/<container>/.
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using Lordatec.Stubs;
using Microsoft.AspNetCore.WebUtilities;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var config = app.Configuration;
string root = config["Storage:DataPath"] ?? throw new InvalidOperationException("Storage:DataPath missing");
string accountName = config["Storage:Account"] ?? throw new InvalidOperationException("Storage:Account missing");
string key = config["Storage:Key"] ?? throw new InvalidOperationException("Storage:Key missing");
string[] types = ["data", "keys", "locks", "snapshots", "index", "config"];
const string v2 = "application/vnd.x.restic.rest.v2";

app.Run(async ctx =>
{
    var req = ctx.Request;
    var res = ctx.Response;
    string account = "", sas = "";
    if (AuthenticationHeaderValue.TryParse(req.Headers.Authorization, out var auth) && auth is { Scheme: "Basic", Parameter: not null })
    {
        var pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Parameter)).Split(':', 2);
        (account, sas) = (pair[0], pair.Length > 1 ? pair[1] : "");
    }
    var segments = req.Path.Value!.Trim('/').Split('/');
    var container = segments[0];
    bool listing = segments.Length == 2 && req.Path.Value.EndsWith('/');
    char permission = req.Method switch
    {
        "GET" or "HEAD" => listing ? 'l' : 'r',
        "POST" => segments.Length == 1 ? 'c' : 'w',
        "DELETE" => 'd',
        _ => '?'
    };
    // Container names are checked only for lowercase letters, digits and hyphens, 3 to 63 long;
    // Azure also requires a letter or digit first and forbids consecutive hyphens.
    if (account != accountName || !Regex.IsMatch(container, "^[a-z0-9-]{3,63}$") ||
        Sas.Check(key, account, container, new QueryCollection(QueryHelpers.ParseQuery(sas)), permission) is { } denied)
    {
        res.StatusCode = 403;
        // The reason from Sas.Check is not sent; Azure answers a failed authentication with an XML
        // error body holding the code and a message.
        await res.WriteAsync("AuthenticationFailed");
        return;
    }

    var dir = Path.Combine(root, account, container);
    if (segments.Length == 1)
    {
        // POST ?create=true is restic's init; DELETE drops the whole container (cloud stand-in).
        if (req.Method == "POST" && req.Query["create"] == "true")
            Directory.CreateDirectory(dir);
        else if (req.Method == "DELETE" && Directory.Exists(dir))
            Directory.Delete(dir, recursive: true);
        else
            res.StatusCode = 404;
        return;
    }
    if (!Directory.Exists(dir) || !types.Contains(segments[1]) || segments.Length > 3 ||
        segments.Length == 3 && !Regex.IsMatch(segments[2], "^[0-9a-f]{1,64}$"))
    {
        res.StatusCode = 404;
        return;
    }
    if (listing && segments[1] != "config")
    {
        var typeDir = Path.Combine(dir, segments[1]);
        var files = Directory.Exists(typeDir) ? new DirectoryInfo(typeDir).GetFiles().Where(f => f.Extension != ".part").ToArray() : [];
        if (req.Headers.Accept.ToString().Contains(v2))
            await res.WriteAsJsonAsync(files.Select(f => new { name = f.Name, size = f.Length }), options: null, v2, ctx.RequestAborted);
        else
            await res.WriteAsJsonAsync(files.Select(f => f.Name), ctx.RequestAborted);
        return;
    }

    var file = segments[1] == "config" ? Path.Combine(dir, "config") : Path.Combine(dir, segments[1], segments.Length == 3 ? segments[2] : "");
    if (segments[1] != "config" && segments.Length != 3)
    {
        res.StatusCode = 404;
        return;
    }
    if (req.Method == "POST")
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        var temp = $"{file}.{Guid.NewGuid():N}.part";
        await using (var stream = File.Create(temp))
            await req.Body.CopyToAsync(stream, ctx.RequestAborted);
        File.Move(temp, file, overwrite: true);
        return;
    }
    var info = new FileInfo(file);
    if (!info.Exists)
    {
        res.StatusCode = 404;
        return;
    }
    if (req.Method == "DELETE")
    {
        info.Delete();
        return;
    }
    long from = 0, to = info.Length - 1;
    // Only bytes=start-[end] is read: a suffix range like bytes=-500 returns the whole file, where
    // HTTP asks for the last 500 bytes.
    var range = Regex.Match(req.Headers.Range.ToString(), @"bytes=(\d+)-(\d*)");
    if (range.Success)
    {
        from = long.Parse(range.Groups[1].Value);
        to = range.Groups[2].Value == "" ? to : Math.Min(to, long.Parse(range.Groups[2].Value));
        res.StatusCode = 206;
        res.Headers.ContentRange = $"bytes {from}-{to}/{info.Length}";
    }
    res.ContentLength = Math.Max(0, to - from + 1);
    if (req.Method == "GET" && res.ContentLength > 0)
        await res.SendFileAsync(file, from, res.ContentLength, ctx.RequestAborted);
});

app.Run();
