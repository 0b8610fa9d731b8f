using System.Security.Cryptography;
using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Service.Cryptography;

/// <summary>
/// Holds the loaded keys for the process: the agent's sender key and the user's recipient key.
/// </summary>
public sealed class KeyHolder
{
    private readonly object _lock = new();
    private ECDiffieHellman? _sender;
    private ECDiffieHellman? _recipient;

    public bool HasKeys
    {
        get
        {
            lock (_lock)
            {
                return _sender != null && _recipient != null;
            }
        }
    }

    /// <summary>
    /// Takes ownership of both keys; earlier keys are disposed.
    /// </summary>
    public void SetKeys(ECDiffieHellman sender, ECDiffieHellman recipient)
    {
        lock (_lock)
        {
            _sender?.Dispose();
            _recipient?.Dispose();
            _sender = sender;
            _recipient = recipient;
        }
    }

    public ECDiffieHellman GetSender()
    {
        lock (_lock)
        {
            Check.State(_sender != null, "No sender key loaded");
            return _sender;
        }
    }

    public ECDiffieHellman GetRecipient()
    {
        lock (_lock)
        {
            Check.State(_recipient != null, "No recipient key loaded");
            return _recipient;
        }
    }

    /// <summary>
    /// The sender's public key as SubjectPublicKeyInfo, sent with every upload.
    /// </summary>
    public byte[] GetPublicSenderKey() => GetSender().ExportSubjectPublicKeyInfo();
}
