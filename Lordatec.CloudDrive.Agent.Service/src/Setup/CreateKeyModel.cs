/*
 * Drives a two-phase setup step for the encryption key. In the first phase the user enters and
 * confirms a password, and Execute sends a CreateKeyRequest through MediatR and keeps the returned
 * PEM text. Once that text is set, the model switches to a backup phase, which changes Title, the
 * button text and CanExecute. In that phase DownloadKey must succeed before Execute hands control
 * to the continuation supplied by the caller. Intercept adds a password-mismatch error to
 * validation.
 */
using System.Security;
using Lordatec.CloudDrive.Agent.Service.Cryptography;
using Lordatec.Framework;
using Lordatec.Framework.Common.Validation;
using Lordatec.Framework.Presentation;
using Lordatec.Framework.Validation;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Setup;

public class CreateKeyModel : EditModel, IInterceptValidation
{
    public const string KeyPemFileName = "CloudDriveEncryption.pem";
    public const string PasswordFileName = "CloudDriveEncryptionPassword.txt";
    private readonly Func<Task> _continueSetup;
    private string _password = string.Empty;
    private string _confirmPassword = string.Empty;
    private string? _pemExportFile;
    private bool _keyDownloaded;

    [LengthBetween(8, 64)]
    public string Password
    {
        get => _password;
        set
        {
            _password = value;
            NotifyChanges();
        }
    }

    [LengthBetween(8, 64)]
    public string ConfirmPassword
    {
        get => _confirmPassword;
        set
        {
            _confirmPassword = value;
            NotifyChanges();
        }
    }

    /// <summary>
    /// A non-null PEM text is the phase switch: the key exists and only the backup step remains.
    /// </summary>
    public bool KeysCreated => _pemExportFile != null;
    public string Title => KeysCreated ? Nls["Backup key"] : Nls["Create key"];
    /// <summary>
    /// Before creation the button follows validation; after creation it stays disabled until
    /// DownloadKey has completed once.
    /// </summary>
    public bool CanExecute => KeysCreated ? _keyDownloaded : IsValid;
    public string ExecuteDescription => KeysCreated ? Nls["Key data secured"] : Nls["Create"];

    private ISender Sender { get; }

    public CreateKeyModel(ISender sender, Func<Task> continueSetup)
    {
        _continueSetup = continueSetup;
        Sender = sender;
        StartChangeTracking();
    }

    public async Task DownloadPassword(Func<string, string, Task> download)
    {
        await download(PasswordFileName, Nls["Password: {0}", Password]);
    }

    public async Task DownloadKey(Func<string, string, Task> download)
    {
        // Throws when called before Execute has created the key.
        Check.State(_pemExportFile != null, "PemExportFile != null");
        await download(KeyPemFileName, _pemExportFile!);
        // Set only after the download callback returns, so a failing download leaves Execute
        // disabled.
        _keyDownloaded = true;
        NotifyChanges();
    }

    public new async Task Execute()
    {
        if (KeysCreated)
        {
            Check.State(_keyDownloaded, "_keyDownloaded");
            await _continueSetup();
        }
        else
        {
            Check.Property(IsValid, nameof(IsValid), null);

            // The password is copied character by character into a read-only SecureString, which
            // is disposed as soon as Send returns.
            using (var password = new SecureString())
            {
                Password.ForEach(password.AppendChar);
                password.MakeReadOnly();

                var result = await Sender.Send(new CreateKeyRequest { Password = password });
                _pemExportFile = result;
            }

            // Raised after the PEM text is stored so that bound Title, CanExecute and
            // ExecuteDescription switch to the backup phase.
            NotifyChanges();
        }
    }

    public void Intercept(ValidationInvocation invocation)
    {
        // The length attributes check each field on its own; this adds the cross-field rule, an
        // ordinal string comparison reported against ConfirmPassword.
        if (Password != ConfirmPassword)
        {
            invocation.Errors.Add(
                new ValidationError(
                    ErrorDescription.For<SelectKeyModel>(MarkForNls.Nls["Password does not match"]),
                    [nameof(ConfirmPassword)]));
        }

        // Continues with the remaining validation whether or not the mismatch error was added.
        invocation.Proceed();
    }
}
