using Microsoft.AspNetCore.DataProtection;

namespace Lordatec.CloudDrive.Agent.Service.Cryptography;

/// <summary>
/// Protects with the service's ASP.NET Core data protection keys.
/// </summary>
public sealed class KeyProtector(IDataProtectionProvider provider) : IProtectKeys
{
    private readonly IDataProtector _protector = provider.CreateProtector("Lordatec.CloudDrive.Agent.Service.Keys");

    public string Protect(string plainText) => _protector.Protect(plainText);

    public string Unprotect(string protectedText) => _protector.Unprotect(protectedText);
}
