namespace Lordatec.CloudDrive.Agent.Service.Cryptography;

/// <summary>
/// Seals secrets (tokens, private keys) before they are written to the database.
/// </summary>
public interface IProtectKeys
{
    string Protect(string plainText);
    string Unprotect(string protectedText);
}
