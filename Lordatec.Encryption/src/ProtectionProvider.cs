/*
 * Wraps ASP.NET Core Data Protection so data is encrypted under certificate-protected keys kept
 * only in memory, with each key handed back to the caller. ForWriting returns a writer plus the
 * serialized XML of the current default key, and ForReading adds such key data to the in-memory
 * repository and returns an adapter that can only decrypt. Both share one lazily built
 * AspNetCoreProvider, guarded by a lock and rebuilt whenever a new key arrives. Adapters hold a
 * usage count on the provider that made them, so a replaced or disposed provider frees its service
 * container only after every adapter from it is disposed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using static Lordatec.Encryption.CryptoStream;
using static Lordatec.Encryption.CodeContracts.Check;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.AuthenticatedEncryption;
using Microsoft.AspNetCore.DataProtection.AuthenticatedEncryption.ConfigurationModel;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.AspNetCore.DataProtection.KeyManagement.Internal;
using Microsoft.AspNetCore.DataProtection.Repositories;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;

namespace Lordatec.Encryption
{
	public sealed class ProtectionProvider : IDisposable
	{
		private readonly object _lock = new object();
		private readonly InMemoryXmlRepository _repo = new();
		/// <summary>
		/// Every protector is created with this one purpose string, so data written by one adapter
		/// can be read by another.
		/// </summary>
		private const string Purpose = "VistaSoftFileProtector";
		private readonly X509Certificate2 _certificate;
		private readonly X509Certificate2[] _oldCertificates;
		/// <summary>
		/// False when constructed only with old certificates, and ForWriting then refuses to run.
		/// </summary>
		private readonly bool _supportsEncryption;
		/// <summary>
		/// Null until first use and again after Dispose; it is only read or replaced under _lock.
		/// </summary>
		private AspNetCoreProvider? _aspNetCoreProvider;

		public ProtectionProvider(X509Certificate2 certificate, params X509Certificate2[] oldCertificates)
		{
			// The active certificate may be null, but then at least one old certificate is needed.
			Argument(certificate is not null || oldCertificates.Length != 0, "At least one certificate is required!");
			_supportsEncryption = certificate is not null;
			// Without an active certificate, the first old certificate fills the key-protection
			// slot, but encryption stays disabled.
			_certificate = certificate ?? oldCertificates.First();
			_oldCertificates = oldCertificates;
		}

		public const int CryptogramOverhead = 64;

		public (IProtectData Writer, byte[] KeyData) ForWriting()
		{
			State(_supportsEncryption, "We only encrypt with an active certificate but this provider was created only with old certificates");
			lock (_lock)
			{
				if (_aspNetCoreProvider is null)
				{
					RebuildProvider();
				}

				// The key ring's default key id is given to the adapter as its 16 bytes, so each
				// Protect call can confirm that key was used.
				var activeId = _aspNetCoreProvider.ActiveKeyId();
				var protectionKey = _repo.GetKeyData(activeId);
				return new(new EncryptionAdapter(_aspNetCoreProvider, activeId.ToByteArray()), protectionKey);
			}
		}

		public IProtectData ForReading(byte[] keyData)
		{
			lock (_lock)
			{
				// AddKeyData returns false for a key id already stored, so the current provider is
				// kept unless it doesn't exist yet.
				if (_repo.AddKeyData(keyData) || _aspNetCoreProvider is null)
				{
					RebuildProvider();
				}

				// A null key id makes the adapter read-only: its Protect throws.
				return new EncryptionAdapter(_aspNetCoreProvider, keyId: null);
			}
		}

		[MemberNotNull(nameof(_aspNetCoreProvider))]
		private void RebuildProvider()
		{
			// Dispose only drops the owner's usage, so adapters still working with the old
			// provider keep its services alive.
			_aspNetCoreProvider?.Dispose();
			_aspNetCoreProvider = new(_repo, _certificate, _oldCertificates);
		}

		public void Dispose()
		{
			lock (_lock)
			{
				if (_aspNetCoreProvider is null)
					return;

				_aspNetCoreProvider.Dispose();
				_aspNetCoreProvider = null;
			}
		}

		private sealed class AspNetCoreProvider : IDisposable
		{
			private readonly ServiceProvider _services;
			private readonly IDataProtectionProvider _protectionProvider;
			private readonly IKeyRingProvider _keyRing;
			private volatile int _disposed;
			/// <summary>
			/// Starts at 1 for the owning ProtectionProvider; for example, with two live adapters
			/// it is 3, and the container is disposed only when owner and both adapters have
			/// released.
			/// </summary>
			private volatile int _usages = 1;

			public AspNetCoreProvider(IXmlRepository repo, X509Certificate2 certificate, params X509Certificate2[] oldCertificates)
			{
				var sc = new ServiceCollection();
				var builder = sc.AddDataProtection();
				// Off Windows the managed AES-256-GCM encryptor does the work of CNG GCM, with the same
				// cryptogram layout and overhead.
				if (OperatingSystem.IsWindows())
					builder.UseCustomCryptographicAlgorithms(new CngGcmAuthenticatedEncryptorConfiguration());
				else
					builder.UseCryptographicAlgorithms(new AuthenticatedEncryptorConfiguration { EncryptionAlgorithm = EncryptionAlgorithm.AES_256_GCM });
				builder.SetApplicationName("VistaSoft")
					.ProtectKeysWithCertificate(certificate)
					.UnprotectKeysWithAnyCertificate(oldCertificates);
				// Points key management at the in-memory repository, so new keys are stored in it
				// and keys added by ForReading are found there.
				builder.Services.AddSingleton<IConfigureOptions<KeyManagementOptions>>(_ =>
					new ConfigureOptions<KeyManagementOptions>(options => options.XmlRepository = repo));

				_services = sc.BuildServiceProvider();

				_protectionProvider = _services.GetRequiredService<IDataProtectionProvider>();
				_keyRing = _services.GetRequiredService<IKeyRingProvider>();
			}

			public void Dispose()
			{
				// Exchange returns the previous flag, so only the first Dispose releases the
				// owner's usage.
				if (Interlocked.Exchange(ref _disposed, value: 1) == 1)
				{
					return;
				}

				ReleaseUsage();
			}

			private void ReleaseUsage()
			{
				if (Interlocked.Decrement(ref _usages) == 0)
				{
					_services.Dispose();
				}
			}

			public IDataProtector CreateProtector()
			{
				NotDisposed(_disposed == 1, this);
				// Counted before the protector is handed out; the adapter's Dispose releases it
				// again through ReleaseProtector.
				Interlocked.Increment(ref _usages);
				return _protectionProvider.CreateProtector(Purpose);
			}

			public void ReleaseProtector(IDataProtector protector)
			{
				ReleaseUsage();
			}

			public Guid ActiveKeyId()
			{
				NotDisposed(_disposed == 1, this);
				return _keyRing.GetCurrentKeyRing().DefaultKeyId;
			}
		}

		private sealed class EncryptionAdapter : IProtectData
		{
			private readonly IDataProtector _protector;
			private readonly AspNetCoreProvider _provider;
			private readonly byte[]? _keyId;
			private volatile int _disposed;

			public EncryptionAdapter(AspNetCoreProvider provider, byte[]? keyId)
			{
				_protector = provider.CreateProtector();
				_provider = provider;
				_keyId = keyId;
			}
			int IProtectData.CryptogramOverhead => ProtectionProvider.CryptogramOverhead;

			public byte[] Protect(byte[] data)
			{
				NotDisposed(_disposed == 1, this);
				State(_keyId is not null, "Cannot encrypt with read only adapter");

				var result = _protector.Protect(data);
				// The cryptogram must carry the key id captured in ForWriting, otherwise writing
				// fails.
				State(UsesRightKey(result, _keyId), "Key changed while writing encrypted stream");
				return result;
			}

			private static bool UsesRightKey(byte[] result, byte[] keyId)
			{
				const int sizeOfMagicHeader = 4;
				// Compares the bytes right after the 4-byte header with the key id; with a 16-byte
				// Guid the result needs at least 20 bytes and bytes 4 to 19 are checked.
				Argument(result.Length >= sizeOfMagicHeader + keyId.Length, "result.Length >= sizeOfMagicHeader + keyId.Length");
				for (int i = 0; i < keyId.Length; i++)
				{
					if (result[sizeOfMagicHeader + i] != keyId[i])
						return false;
				}

				return true;
			}

			public byte[] Unprotect(byte[] data)
			{
				NotDisposed(_disposed == 1, this);
				return _protector.Unprotect(data);
			}

			public void Dispose()
			{
				// Only the first Dispose gives the usage back to the provider.
				if (Interlocked.Exchange(ref _disposed, value: 1) == 0)
				{
					_provider.ReleaseProtector(_protector);
				}
			}
		}

		// Ein threadsicheres simples Repository im Speicher
		private sealed class InMemoryXmlRepository : IXmlRepository
		{
			private static readonly XName KeyElementName = "key";
			private static readonly XName IdAttributeName = "id";
			private readonly List<XElement> _elements = new();

			IReadOnlyCollection<XElement> IXmlRepository.GetAllElements()
			{
				lock (_elements)
				{
					// Returns a copy so callers can enumerate while other threads add elements.
					return _elements.ToList().AsReadOnly();
				}
			}

			void IXmlRepository.StoreElement(XElement element, string? friendlyName)
			{
				lock (_elements)
				{
					// Appends without the duplicate-id check that AddKeyData performs.
					_elements.Add(element);
				}
			}

			public byte[] GetKeyData(Guid id)
			{
				lock (_elements)
				{
					foreach (var element in _elements)
					{
						if (element.Name != KeyElementName)
							continue;

						if ((Guid)element.Attribute(IdAttributeName)! == id)
						{
							return XElementToUtf8ByteArray(element);
						}
					}
				}

				// Reached when no key element carries the id.
				throw new ArgumentException($"Could not find key for id '{id}'", nameof(id));
			}

			public bool AddKeyData(byte[] data)
			{
				var element = Utf8ByteArrayToXElement(data);
				// Only a root key element is accepted; the duplicate check by id then runs under
				// the lock together with the add.
				Argument(element.Name == KeyElementName, "element.Name == KeyElementName");
				lock (_elements)
				{
					var keyId = (Guid)element.Attribute(IdAttributeName)!;
					if (_elements.Any(e => e.Name == KeyElementName && (Guid)e.Attribute(IdAttributeName)! == keyId))
					{
						return false; // already present
					}

					_elements.Add(element);
					return true;
				}
			}

			private static byte[] XElementToUtf8ByteArray(XElement element)
			{
				using var ms = new MemoryStream();
				element.Save(ms, SaveOptions.DisableFormatting);
				return ms.ToArray();
			}

			private static XElement Utf8ByteArrayToXElement(byte[] bytes)
			{
				using var ms = new MemoryStream(bytes);
				var element = XElement.Load(ms);
				return element;
			}
		}
	}
}
