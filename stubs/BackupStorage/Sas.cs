// Stand-in for Azure's shared access signatures: the cloud stand-in signs a service SAS for one
// container with the storage account key, the backup storage stand-in checks it. Built into both.
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;

namespace Lordatec.Stubs;

public static class Sas
{
    public const string Version = "2018-03-28";
    const string TimeFormat = "yyyy-MM-ddTHH:mm:ssZ";

    static string Signature(string key, string account, string container, string sp, string st, string se)
    {
        // The service SAS string-to-sign of this version; identifier, IP, protocol and the
        // response headers stay empty.
        var toSign = string.Join('\n', sp, st, se, $"/blob/{account}/{container}", "", "", "", Version, "", "", "", "", "");
        return Convert.ToBase64String(HMACSHA256.HashData(Convert.FromBase64String(key), Encoding.UTF8.GetBytes(toSign)));
    }

    /// <summary>The query (no '?') of a container SAS.</summary>
    public static string Sign(string key, string account, string container, string permissions, TimeSpan validFor)
    {
        var st = DateTime.UtcNow.AddMinutes(-5).ToString(TimeFormat);
        var se = DateTime.UtcNow.Add(validFor).ToString(TimeFormat);
        var sig = Signature(key, account, container, permissions, st, se);
        return $"sv={Version}&sr=c&sp={permissions}&st={Uri.EscapeDataString(st)}&se={Uri.EscapeDataString(se)}&sig={Uri.EscapeDataString(sig)}";
    }

    /// <summary>Null when the query grants the permission on the container, else the reason.</summary>
    public static string? Check(string key, string account, string container, IQueryCollection q, char permission)
    {
        string sp = q["sp"].ToString(), st = q["st"].ToString(), se = q["se"].ToString();
        if (q["sv"] != Version || q["sr"] != "c" || q["sig"] != Signature(key, account, container, sp, st, se))
            return "Signature did not match";
        var now = DateTimeOffset.UtcNow;
        if (DateTimeOffset.Parse(se) < now || (st != "" && DateTimeOffset.Parse(st) > now))
            return "Signature not valid at this time";
        return sp.Contains(permission) ? null : "Permission missing: " + permission;
    }
}
