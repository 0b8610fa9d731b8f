/*
 * Checks that an executable carries an Authenticode signature that holds up. On Windows the file
 * goes to WinVerifyTrust through P/Invoke with marshalled structs. Elsewhere the whole file is
 * read and the PE headers are walked to the certificate table. The PKCS#7 blob found there is
 * decoded and its signature and signer chain are checked. The image is then rehashed with the
 * algorithm named in the signed content and compared with the digest stored there. Parse, I/O and
 * crypto failures of the listed kinds give false instead of an exception.
 */
using System.Buffers.Binary;
using System.Formats.Asn1;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;

namespace Lordatec.CloudDrive.Agent.Service.AutoUpdate;

/// <summary>
/// Accepts an executable only with a valid Authenticode signature whose certificate chains to a
/// trusted root: WinVerifyTrust on Windows; elsewhere the same check of the signature embedded in
/// the PE file (image hash, CMS signature and chain).
/// </summary>
public sealed class FileSignatureChecker : InstallerStorage.ICheckFileSignature
{
    public bool ValidateSigningOfExecutable(string filePath)
    {
        return OperatingSystem.IsWindows() ? WinVerifyTrust(filePath) : VerifyAuthenticode(filePath);
    }

    private static bool VerifyAuthenticode(string filePath)
    {
        try
        {
            var file = File.ReadAllBytes(filePath);
            // Offset 0x3C of the DOS header holds the file offset of the PE signature; a value of
            // 0x80 puts the signature at byte 128.
            var peOffset = BinaryPrimitives.ReadInt32LittleEndian(file.AsSpan(0x3C));
            if (BinaryPrimitives.ReadUInt32LittleEndian(file.AsSpan(peOffset)) != 0x00004550) // "PE\0\0"
                return false;

            // The optional header follows the 4-byte signature and the 20-byte COFF header, hence
            // +24.
            var optionalHeader = peOffset + 24;
            // Magic 0x20B marks PE32+, whose data directories begin at optional-header offset 112
            // instead of 96.
            var isPe32Plus = BinaryPrimitives.ReadUInt16LittleEndian(file.AsSpan(optionalHeader)) == 0x20B;
            var checksumOffset = optionalHeader + 64;
            // The certificate table is data directory 4, each entry 8 bytes (address, size); for
            // PE32 that is optional header + 96 + 32 = +128.
            var certificateEntry = optionalHeader + (isPe32Plus ? 112 : 96) + 4 * 8;
            // For this directory the address is a file offset, so it indexes the byte array
            // directly.
            var certificateTable = BinaryPrimitives.ReadInt32LittleEndian(file.AsSpan(certificateEntry));
            var certificateSize = BinaryPrimitives.ReadInt32LittleEndian(file.AsSpan(certificateEntry + 4));
            if (certificateTable == 0 || certificateSize <= 8)
                return false;

            // WIN_CERTIFICATE: length, revision, type, then the PKCS#7 signed data.
            var length = BinaryPrimitives.ReadInt32LittleEndian(file.AsSpan(certificateTable));
            var signedCms = new SignedCms();
            // The length counts the 8-byte header, so the PKCS#7 data is length - 8 bytes starting
            // 8 bytes into the table.
            signedCms.Decode(file.AsSpan(certificateTable + 8, length - 8));
            // With verifySignatureOnly false the signer certificates are chain-validated too; a
            // failure throws CryptographicException.
            signedCms.CheckSignature(verifySignatureOnly: false);

            // The signed content (SpcIndirectDataContent) ends with the digest of the image.
            var content = new AsnReader(signedCms.ContentInfo.Content, AsnEncodingRules.DER).ReadSequence();
            // Skips the leading data element to reach the DigestInfo sequence.
            content.ReadEncodedValue();
            var digestInfo = content.ReadSequence();
            var algorithm = digestInfo.ReadSequence().ReadObjectIdentifier();
            var expectedDigest = digestInfo.ReadOctetString();

            // Any OID not matched here is hashed with SHA-256.
            using var hash = IncrementalHash.CreateHash(algorithm switch
            {
                "1.3.14.3.2.26" => HashAlgorithmName.SHA1,
                "2.16.840.1.101.3.4.2.2" => HashAlgorithmName.SHA384,
                "2.16.840.1.101.3.4.2.3" => HashAlgorithmName.SHA512,
                _ => HashAlgorithmName.SHA256
            });
            // The image hash leaves out the checksum, the certificate table entry and the table.
            hash.AppendData(file, 0, checksumOffset);
            // Each range stops just before a field left out of the hash: this one resumes after
            // the 4-byte checksum and runs to the certificate directory entry.
            hash.AppendData(file, checksumOffset + 4, certificateEntry - checksumOffset - 4);
            hash.AppendData(file, certificateEntry + 8, certificateTable - certificateEntry - 8);
            // Resumes after the certificate table and runs to the end of the file.
            hash.AppendData(file, certificateTable + certificateSize, file.Length - certificateTable - certificateSize);

            return hash.GetHashAndReset().AsSpan().SequenceEqual(expectedDigest);
        }
        catch (Exception e) when (e is CryptographicException or AsnContentException or ArgumentException or IOException)
        {
            // Truncated files make the span reads throw ArgumentOutOfRangeException, an
            // ArgumentException, so they also land here.
            return false;
        }
    }

    #region WinVerifyTrust

    private static readonly Guid GenericVerifyV2 = new("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

    private static bool WinVerifyTrust(string filePath)
    {
        var fileInfo = new WinTrustFileInfo
        {
            StructSize = (uint)Marshal.SizeOf<WinTrustFileInfo>(),
            FilePath = filePath
        };
        // WinTrustData refers to the file info by pointer, so it is copied into unmanaged memory,
        // which the finally block frees.
        var fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf<WinTrustFileInfo>());
        try
        {
            Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
            var data = new WinTrustData
            {
                StructSize = (uint)Marshal.SizeOf<WinTrustData>(),
                UiChoice = 2,            // WTD_UI_NONE
                RevocationChecks = 0,    // WTD_REVOKE_NONE
                UnionChoice = 1,         // WTD_CHOICE_FILE
                FileInfo = fileInfoPtr,
                StateAction = 0,         // WTD_STATEACTION_IGNORE
                ProvFlags = 0x80         // WTD_REVOCATION_CHECK_NONE
            };
            var action = GenericVerifyV2;
            // A zero return means the signature verified; every other code rejects the file.
            return WinVerifyTrust(IntPtr.Zero, ref action, ref data) == 0;
        }
        finally
        {
            Marshal.FreeHGlobal(fileInfoPtr);
        }
    }

    /// <summary>
    /// Field order and types follow the native WINTRUST_FILE_INFO; the Unicode charset marshals
    /// FilePath as a wide string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WinTrustFileInfo
    {
        public uint StructSize;
        public string FilePath;
        public IntPtr File;
        public IntPtr KnownSubject;
    }

    /// <summary>
    /// Follows the native WINTRUST_DATA field by field; StructSize tells the API which layout it
    /// was given.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WinTrustData
    {
        public uint StructSize;
        public IntPtr PolicyCallbackData;
        public IntPtr SipClientData;
        public uint UiChoice;
        public uint RevocationChecks;
        public uint UnionChoice;
        public IntPtr FileInfo;
        public uint StateAction;
        public IntPtr StateData;
        public string? UrlReference;
        public uint ProvFlags;
        public uint UiContext;
        public IntPtr SignatureSettings;
    }

    [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
    private static extern int WinVerifyTrust(IntPtr hwnd, ref Guid actionId, ref WinTrustData data);

    #endregion
}
