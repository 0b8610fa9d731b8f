/*
 * Encrypts and decrypts backup passwords with AES-GCM under a key derived by ECDH between a sender
 * key and a recipient key from KeyHolder. The SHA-256 derivation uses the backup uid's bytes as
 * salt. Encryption stores the ciphertext, a random nonce, the tag and the sender's public key
 * together. Decryption rebuilds the sender side from that stored public key and combines it with
 * the recipient key, so it needs the same uid that encryption used.
 */
using Lordatec.CloudDrive.Agent.Service.Cryptography;
using Lordatec.Framework;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups;

public sealed class PasswordEncryption
{
	/// <summary>
	/// These are the largest sizes AesGcm accepts: a 16-byte tag and a 12-byte nonce. Decryption
	/// relies on the same constants.
	/// </summary>
	private static readonly int TagSize = AesGcm.TagByteSizes.MaxSize;
	private static readonly int NonceSize = AesGcm.NonceByteSizes.MaxSize;

	private readonly KeyHolder _keyHolder;

	public PasswordEncryption(KeyHolder keyHolder)
	{
		_keyHolder = keyHolder;
	}

	public EncryptedPassword EncryptPassword(SecureString securePassword, Guid backupUid)
	{
		Check.ArgumentNotEmptyGuid(backupUid, nameof(backupUid));
		Check.State(_keyHolder.HasKeys);

		var encryptionKey = DeriveEncryptionKey(backupUid);

		using var aesGcm = new AesGcm(encryptionKey, TagSize);

		var plaintextPassword = new NetworkCredential(string.Empty, securePassword).Password;
		var plaintextBytes = Encoding.UTF8.GetBytes(plaintextPassword);

		var nonce = new byte[NonceSize];
		var tag = new byte[TagSize];
		// GCM adds no padding, so the ciphertext has exactly the plaintext's UTF-8 byte length,
		// and decryption sizes its output buffer from it.
		var ciphertext = new byte[plaintextBytes.Length];

		// Every call draws a fresh random nonce, so encrypting the same password twice produces
		// different ciphertexts and tags.
		RandomNumberGenerator.Fill(nonce);

		aesGcm.Encrypt(nonce, plaintextBytes, ciphertext, tag);

		return new EncryptedPassword
		{
			Content = ciphertext,
			Nonce = nonce,
			Tag = tag,
			SenderPublicKey = _keyHolder.GetPublicSenderKey(),
		};
	}

	/// <summary>
	/// The derivation combines the sender's private key with the recipient's public key.
	/// DeriveDecryptionKey reaches the same ECDH secret from the opposite pair.
	/// </summary>
	private byte[] DeriveEncryptionKey(Guid backupUid)
	{
		var sender = _keyHolder.GetSender();
		var recipient = _keyHolder.GetRecipient();
		var salt = GenerateSalt(backupUid);

		return sender.DeriveKeyFromHash(recipient.PublicKey, HashAlgorithmName.SHA256, salt);
	}

	public void DecryptPassword(EncryptedPassword encryptedPassword, Guid backupUid, SecureString securePassword)
	{
		Check.ArgumentNotEmptyGuid(backupUid, nameof(backupUid));
		Check.State(_keyHolder.HasKeys);

		var salt = GenerateSalt(backupUid);
		var decryptionKey = DeriveDecryptionKey(encryptedPassword, salt);

		using var aesGcm = new AesGcm(decryptionKey, TagSize);

		var plaintextBytes = new byte[encryptedPassword.Content.Length];

		// Decrypt throws if the tag does not verify, for example with a different uid salt or
		// altered content. In that case nothing is appended to securePassword.
		aesGcm.Decrypt(encryptedPassword.Nonce, encryptedPassword.Content, encryptedPassword.Tag, plaintextBytes);

		// Decode the UTF-8 bytes back to the original chars.
		foreach (var c in Encoding.UTF8.GetChars(plaintextBytes))
			securePassword.AppendChar(c);
    }

	private byte[] DeriveDecryptionKey(EncryptedPassword encryptedPassword, byte[] salt)
	{
		using var senderEcdh = CryptographyParameters.CreateEcDiffieHellmanCng();

		// The sender key is read from the stored public key, not from KeyHolder. A password
		// therefore decrypts as long as the recipient key is still the one it was encrypted for.
		senderEcdh.ImportSubjectPublicKeyInfo(encryptedPassword.SenderPublicKey, out int _);

		var recipientEcdh = _keyHolder.GetRecipient();
        // Don't understand, why we must call this
		recipientEcdh.ExportSubjectPublicKeyInfo();

		return recipientEcdh.DeriveKeyFromHash(senderEcdh.PublicKey, HashAlgorithmName.SHA256, salt);
	}

	/// <summary>
	/// Guid.ToByteArray yields 16 bytes, so each backup gets its own salt and its own derived key.
	/// </summary>
	private static byte[] GenerateSalt(Guid backupUid) => backupUid.ToByteArray();
}
