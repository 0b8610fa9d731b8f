/*
 * UI model that lets the user supply an existing password-protected private key file and checks it
 * against the account's recipient public key before handing it on. OpenFile buffers the file in
 * memory. Finish needs a password and a non-empty buffer; it parses and checks the key, sends a
 * SelectKeyRequest and then runs the continuation callback. When the key cannot be parsed,
 * decrypted or matched, a localized error is shown and the continuation is not run.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text;
using Lordatec.CloudDrive.Agent.Service.Cryptography;
using MediatR;
using Lordatec.Framework.Presentation;

namespace Lordatec.CloudDrive.Agent.Service.Setup;

public sealed class SelectKeyModel : DataModel
{
  private readonly byte[] _recipientPublicKey;
  private readonly Func<Task> _continueSetup;

  public SelectKeyModel(ISender sender, byte[] recipientPublicKey, Func<Task> continueSetup)
  {
    Sender = sender;
    _recipientPublicKey = recipientPublicKey;
    _continueSetup = continueSetup;
  }

  private ISender Sender { get; }

  private MemoryStream? _memoryStream;
  public string KeyName { get; private set; } = string.Empty;

  private string? _password;
  public string? Password
  {
    get => _password;
    set
    {
      _password = value;
      NotifyChanges();
    }
  }

  public string? ErrorMessage { get; private set; }

  /// <summary>
  /// This is false until OpenFile has buffered at least one byte; a null stream makes the
  /// comparison null, which is also false.
  /// </summary>
  public bool CanFinish => Password.IsNotNullOrEmpty() && _memoryStream?.Length > 0;

  public async Task Finish()
  {
    // Finish may only run when CanFinish holds, so the UI should enable it only in that state.
    Check.State(CanFinish);

    // The previous error is cleared and the UI notified before parsing, so a retry does not show a
    // stale message.
    ErrorMessage = null;

    NotifyChanges();

    if (!TryParseKey(out var key))
    {
      SetError();

      return;
    }

    // Send is awaited inside the using block, so the key stays undisposed for the whole request.
    using (key)
    {
      await Sender
        .Send(new SelectKeyRequest {RecipientKey = key});
    }

    // The setup continues only after the key request has finished.
    await _continueSetup();
  }

  private void SetError()
  {
    ErrorMessage = Nls["Finish failed. Possible causes: Incorrect key, key not recognized or incorrect password."];

    NotifyChanges();
  }

  /// <summary>
  /// Copies the stream!
  /// </summary>
  /// <param name="fileName">Used in files dialog to display file name.</param>
  /// <param name="stream">The remaining stream of the file just opened.</param>
  public async Task OpenFile(string fileName, Stream stream)
  {
    KeyName = fileName;

    // Each call replaces the previous buffer, so only the most recently opened file is parsed.
    _memoryStream = new MemoryStream();

    // The caller's stream is read from its current position and is not disposed here.
    await stream.CopyToAsync(_memoryStream);

    NotifyChanges();
  }

  private bool TryParseKey([NotNullWhen(true)] out ECDiffieHellman? key)
  {
    Check.State(_memoryStream != null);

    key = CryptographyParameters.CreateEcDiffieHellmanCng();

    try
    {
      // ToArray returns the whole buffer whatever its read position, so the entire file is decoded
      // as UTF-8 PEM text.
      var pem = Encoding.UTF8.GetString(_memoryStream.ToArray());

      key.ImportFromEncryptedPem(pem, Password);

      // The DER SubjectPublicKeyInfo bytes are compared, so a key that decrypts correctly but
      // belongs to another account yields false.
      return key.ExportSubjectPublicKeyInfo().SequenceEqual(_recipientPublicKey);
    }
    catch (Exception)
    {
      // Any exception, such as a wrong password or malformed PEM, disposes the key and reports
      // failure instead of throwing.
      key.Dispose();

      key = null;

      return false;
    }
  }
}
