using System.Security;
using System.Security.Cryptography;

namespace Lordatec.CloudDrive.Agent.Service.Cryptography;

public static class PasswordGenerator
{
    /// <summary>
    /// ASCII only: a decrypted password is read back byte by byte into chars.
    /// </summary>
    private const string Characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_.:+*#!?";

    /// <summary>
    /// Appends <paramref name="length"/> random characters to <paramref name="password"/>.
    /// </summary>
    public static void GenerateSecurePassword(SecureString password, int length)
    {
        for (var i = 0; i < length; i++)
        {
            password.AppendChar(Characters[RandomNumberGenerator.GetInt32(Characters.Length)]);
        }
    }
}
