using System.Text;
using Lordatec.CloudDrive.Agent.Service.Cryptography;
using Lordatec.CloudDrive.Agent.Service.Setup;
using Lordatec.CloudDrive.Common;
using Lordatec.CloudDrive.Common.UnitOfWork;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

public sealed class KeyTests : IAsyncLifetime
{
    /// <summary>
    /// The chunk's file identifier, normalized the same way for encryption and for decryption.
    /// </summary>
    private const string FileId = "images>2024>scan.dcm";

    private readonly FakeCloud _cloud = new(_ => { });
    private readonly ServiceHarness _agent;
    private readonly ServiceHarness _newInstallation;

    public KeyTests()
    {
        // Both harnesses talk to the same cloud: _agent creates the key and _newInstallation
        // imports it.
        _agent = new ServiceHarness(_cloud);
        _newInstallation = new ServiceHarness(_cloud);
    }

    [Fact]
    public async Task ChunkEncryptedByTheAgentDecryptsWithTheDownloadedPemAndPassword()
    {
        var (pem, password) = await CreateAndDownloadKey(_agent);

        var plaintext = Encoding.UTF8.GetBytes("chunk of a VistaSoft image");
        var encryptor = _agent.Get<Encryptor>();
        // Encrypts the stream as chunk 0 with a chunk size of 4 × 1024 × 1024 = 4,194,304 bytes,
        // and the 26-byte plaintext fits in it.
        var (cryptogram, signature) = await encryptor.EncryptAsync(new MemoryStream(plaintext), PathName.Normalize(FileId), 0, 4 * 1024 * 1024, CancellationToken.None);
        // The decryptor of the other installation needs the encrypting side's public sender key.
        var senderPublicKey = _agent.Get<KeyHolder>().GetPublicSenderKey();

        var continued = false;
        // The continue callback sets continued only if the model moves on. The agent's recipient
        // public key is passed as the one the cloud holds.
        var selectKey = new SelectKeyModel(_newInstallation.Get<ISendRequest>(), RecipientPublicKey(_agent), () => Task.FromResult(continued = true)) { Password = password };
        await selectKey.OpenFile(CreateKeyModel.KeyPemFileName, new MemoryStream(Encoding.UTF8.GetBytes(pem)));
        await selectKey.Finish();

        Assert.True(continued);
        // Checks the signature from EncryptAsync against the cryptogram's content before
        // decrypting.
        HashHelper.VerifyHash(cryptogram.Content, signature);
        var decrypted = new MemoryStream();
        await _newInstallation.Get<Decryptor>().DecryptAsync(cryptogram, PathName.Normalize(FileId), 0, senderPublicKey, decrypted, CancellationToken.None);
        Assert.Equal(plaintext, decrypted.ToArray());
        // Authenticated with its file and position: another chunk index is refused.
        await Assert.ThrowsAnyAsync<System.Security.Cryptography.CryptographicException>(() =>
            _newInstallation.Get<Decryptor>().DecryptAsync(cryptogram, PathName.Normalize(FileId), 1, senderPublicKey, new MemoryStream(), CancellationToken.None));
    }

    [Fact]
    public async Task WrongPasswordIsRefused()
    {
        var (pem, _) = await CreateAndDownloadKey(_agent);

        var continued = false;
        var selectKey = new SelectKeyModel(_newInstallation.Get<ISendRequest>(), RecipientPublicKey(_agent), () => Task.FromResult(continued = true)) { Password = "not the password" };
        await selectKey.OpenFile(CreateKeyModel.KeyPemFileName, new MemoryStream(Encoding.UTF8.GetBytes(pem)));
        await selectKey.Finish();

        // A wrong password stops the flow: the callback never ran, an error message is shown, and
        // no keys were taken.
        Assert.False(continued);
        Assert.NotNull(selectKey.ErrorMessage);
        Assert.False(_newInstallation.Get<KeyHolder>().HasKeys);
    }

    /// <summary>
    /// The setup page's two steps: create the key, then download the key file and the password.
    /// </summary>
    private static async Task<(string Pem, string Password)> CreateAndDownloadKey(ServiceHarness agent)
    {
        var continued = false;
        // Both password fields must carry the same text for the key to be created.
        var createKey = new CreateKeyModel(agent.Get<ISendRequest>(), () => Task.FromResult(continued = true))
        {
            Password = "correct horse battery",
            ConfirmPassword = "correct horse battery",
        };
        await createKey.Execute();

        var files = new Dictionary<string, string>();
        // Collects each downloaded file by name instead of handing it to a browser.
        Func<string, string, Task> download = (name, content) => Task.FromResult(files[name] = content);
        await createKey.DownloadKey(download);
        await createKey.DownloadPassword(download);
        // Execute runs once before and once after both downloads, and by the end the continue
        // callback must have run.
        await createKey.Execute();

        Assert.True(continued);
        var passwordFile = files[CreateKeyModel.PasswordFileName];
        // Takes everything after the last "Password: ". For example, a file ending in "Password:
        // xyz" gives "xyz".
        return (files[CreateKeyModel.KeyPemFileName], passwordFile[(passwordFile.LastIndexOf("Password: ") + "Password: ".Length)..]);
    }

    /// <summary>
    /// The public key the cloud holds for the account: the one provisioning sends.
    /// </summary>
    private static byte[] RecipientPublicKey(ServiceHarness agent) => agent.Get<KeyHolder>().GetRecipient().ExportSubjectPublicKeyInfo();

    public Task InitializeAsync() => Task.CompletedTask;

    /// <summary>
    /// The harnesses are disposed before the cloud they both use.
    /// </summary>
    public async Task DisposeAsync()
    {
        _agent.Dispose();
        _newInstallation.Dispose();
        await _cloud.DisposeAsync();
    }
}
