/*
 * Tests the agent's self-update. A fake portal reports a version and can serve an installer, and
 * it refuses the stats call with 403 and the "version incompatible" cause. The theory builds a
 * minimal PE32+ image signed with a throwaway code-signing certificate trusted for the check. A
 * newer signed installer must be stored and started with /q, an altered one must end up deleted,
 * and an older version must leave nothing behind. The second test runs the whole service and
 * checks that a 403 marks the link status outdated and the start page shows the outdated error.
 */
using System.Buffers.Binary;
using System.Diagnostics;
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Agent.Service.AutoUpdate;
using Lordatec.CloudDrive.Agent.Service.Home;
using Lordatec.CloudDrive.Agent.Service.Lifecycle.Scheduler;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.Setup;
using Lordatec.CloudDrive.Agent.Service.Stats;
using Lordatec.Framework.Presentation.Razor.PresentationBinding;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.CloudDrive.WebContracts.AgentAuthorization;
using Lordatec.CloudDrive.WebContracts.Stats;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

public sealed class AutoUpdateJobTests
{
    /// <summary>
    /// The download location is built from the incoming request's scheme and host, so it points
    /// back at this fake server; installer.exe is only mapped when bytes are given.
    /// </summary>
    private static FakeCloud Portal(byte[]? installer, string version = "99.0.0.1") => new(app =>
    {
        app.MapGet("api/CheckVersion", (HttpRequest request) => Results.Json(new
        {
            ApplicationVersion = version, DownloadLocation = $"{request.Scheme}://{request.Host}/installer.exe"
        }));
        if (installer != null)
            app.MapGet("installer.exe", () => Results.Bytes(installer));
        // Every call of the agent is refused: its version is no longer accepted.
        app.MapGet(StatsRoutes.Stats, () => Results.Text(((int)AuthorizationFailureCause.AgentVersionIncompatible).ToString(), statusCode: 403));
    });

    /// <summary>
    /// The newer version's installer lands in the settings folder and is started quietly when its
    /// Authenticode signature holds (a code-signing certificate this user trusts); one changed after
    /// signing is deleted, not started; a version that isn't newer is not even downloaded.
    /// </summary>
    [Theory]
    [InlineData("99.0.0.1", false, true)]
    [InlineData("99.0.0.1", true, false)]
    [InlineData("1.0.0.0", false, false)]
    public async Task SignedInstallerOfANewerVersionIsStartedQuietlyAndAnAlteredOneIsNot(string version, bool altered, bool isStarted)
    {
        using var key = RSA.Create(2048);
        // Self-signed and marked as a CA with the code-signing usage, valid from a day ago to a
        // day ahead, so it can act as its own trusted root.
        var request = new CertificateRequest("CN=Installer signing test", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyCertSign, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.3")], false));
        using var signer = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        // A copy without the private key, for the trust store.
        using var trusted = X509CertificateLoader.LoadCertificate(signer.RawData);
        var installer = SignedImage(signer);
        // Offset 0x100 (256) lies past the certificate table entry (232 to 239) inside the hashed
        // part of the 512-byte image, so flipping one bit there breaks the signed digest.
        if (altered)
            installer[0x100] ^= 1;
        await using var portal = Portal(installer, version);
        var settingsFolder = Directory.CreateTempSubdirectory("settings-").FullName;
        ProcessStartInfo? started = null;
        var options = Options.Create(new AutoUpdateOptions { AutoUpdateEnabled = true });
        // The updater is built by hand; the start callback records the ProcessStartInfo instead of
        // starting a process.
        var updater = new AutoUpdater(options, new RequestScheduler(), new VersionApiClient(portal.CreateClient(), options),
            new DownloadInstallerClient(new HttpClient()),
            new InstallerStorage(settingsFolder, new FileSignatureChecker(), info => started = info), new Log4NetLogger<AutoUpdater>());

        using var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        roots.Open(OpenFlags.ReadWrite);
        // Trust is added only around the check and removed in finally, so the user's root store is
        // left as it was.
        roots.Add(trusted);
        try
        {
            // All three cases expect IsOutdated; they differ only in what happens to the installer
            // afterwards.
            Assert.True((await updater.PerformUpdateCheckOnOutdated())!.IsOutdated);
        }
        finally
        {
            roots.Remove(trusted);
        }

        // The fixed name the installer is stored under in the settings folder.
        var installerFile = Path.Combine(settingsFolder, "VistaSoft-Cloud-Drive-Installer.exe");
        if (!isStarted)
        {
            Assert.Null(started);
            Assert.False(File.Exists(installerFile));
        }
        else
        {
            Assert.Equal(installerFile, started!.FileName);
            Assert.Equal("/q", started.Arguments);
            Assert.Equal(installer, await File.ReadAllBytesAsync(installerFile));
        }
        Directory.Delete(settingsFolder, true);
    }

    /// <summary>
    /// A 403 "agent outdated" reply to any call makes the agent check for the new version (whose
    /// installer can't be had here) and the start page then shows the outdated setup error.
    /// </summary>
    [Fact]
    public async Task AgentOutdatedReplyShowsTheOutdatedSetupError()
    {
        await using var portal = Portal(null);
        using var vistaSoft = new VistaSoftLayout();
        using var service = new ServiceHarness(null, vistaSoft, new()
        {
            ["WebClient:ProvisionUrl"] = portal.Uri.ToString(), ["WebClient:BackupUrl"] = portal.Uri.ToString(),
            ["AutoUpdate:VersionApiUrl"] = portal.Uri.ToString(), ["AutoUpdate:AutoUpdateEnabled"] = "true",
        });
        service.Get<VistaSoft.VistaSoftSourceFileProvider>().Initialize();
        await IntegrityCheckJobTests.LinkAsync(service);

        // The portal's 403 surfaces to the caller as HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(() => service.Send(new GetBackupStatsRequest()));

        LinkStatus? linkStatus = null;
        // The outdated mark is set after the refusal, so the link status is re-read through a new
        // scope every 100 ms for up to 10 s.
        for (var i = 0; i < 100 && linkStatus?.Outdated != true; i++)
        {
            await Task.Delay(100);
            await service.Scopes.RunInNewScopeAsync<IRepository<LinkStatus>>(async r => linkStatus = await r.GetAsync(LinkStatus.DefaultId));
        }
        var index = await SetupTests.Screen<IndexScreen>(service);
        var error = Assert.IsType<AgentOutdatedSetupError>(index.InitializationError);
        Assert.Equal(new Version(99, 0, 0, 1), error.RequiredAgentVersion);
        // The view locator must map the error to its own view so the page can render it.
        Assert.Equal(typeof(AgentOutdatedSetupErrorView), service.Get<ViewLocator>().FindViewType(error.GetType()));
    }

    /// <summary>
    /// A PE32+ image with an Authenticode signature (SpcIndirectDataContent with the image's SHA-256
    /// digest) in its certificate table.
    /// </summary>
    private static byte[] SignedImage(X509Certificate2 signer)
    {
        // e_lfanew at 0x3C points to 0x40. The optional header follows the 4-byte signature and
        // 20-byte COFF header at 88. CheckSum sits 64 bytes in, at 152. In PE32+ the data
        // directories start 112 bytes in, and the certificate table is the fifth 8-byte entry, at
        // 88 + 112 + 32 = 232.
        const int peHeader = 0x40, optionalHeader = peHeader + 24, checksum = optionalHeader + 64, certificateEntry = optionalHeader + 112 + 4 * 8;
        var image = new byte[512];
        "MZ"u8.CopyTo(image);
        BinaryPrimitives.WriteInt32LittleEndian(image.AsSpan(0x3C), peHeader);
        "PE\0\0"u8.CopyTo(image.AsSpan(peHeader));
        // SizeOfOptionalHeader: 112 bytes of fields plus 16 directories of 8 bytes each gives 240.
        BinaryPrimitives.WriteUInt16LittleEndian(image.AsSpan(peHeader + 20), 240);
        // Magic 0x20B marks the optional header as PE32+.
        BinaryPrimitives.WriteUInt16LittleEndian(image.AsSpan(optionalHeader), 0x20B);
        // The digest leaves out the checksum and the certificate table's entry.
        var digest = SHA256.HashData([.. image[..checksum], .. image[(checksum + 4)..certificateEntry], .. image[(certificateEntry + 8)..]]);
        var content = new AsnWriter(AsnEncodingRules.DER);
        // SpcIndirectDataContent: a sequence of the PE image data type and a DigestInfo of SHA-256
        // with its NULL parameters and the image digest.
        using (content.PushSequence())
        {
            using (content.PushSequence())
                content.WriteObjectIdentifier("1.3.6.1.4.1.311.2.1.15");
            using (content.PushSequence())
            {
                using (content.PushSequence())
                {
                    content.WriteObjectIdentifier("2.16.840.1.101.3.4.2.1");
                    content.WriteNull();
                }
                content.WriteOctetString(digest);
            }
        }
        // Wrapped as SPC_INDIRECT_DATA content in a CMS signed-data structure.
        var cms = new SignedCms(new ContentInfo(new Oid("1.3.6.1.4.1.311.2.1.4"), content.Encode()));
        // Only the signer's certificate is embedded, so its chain ends at the root the test
        // trusts.
        cms.ComputeSignature(new CmsSigner(signer) { IncludeOption = X509IncludeOption.EndCertOnly });
        var signature = cms.Encode();
        // WIN_CERTIFICATE: length, revision 2.0, PKCS#7 signed data, padded to 8 bytes.
        var table = new byte[(8 + signature.Length + 7) / 8 * 8];
        // dwLength counts the header and signature without the padding.
        BinaryPrimitives.WriteInt32LittleEndian(table, 8 + signature.Length);
        BinaryPrimitives.WriteUInt16LittleEndian(table.AsSpan(4), 0x0200);
        BinaryPrimitives.WriteUInt16LittleEndian(table.AsSpan(6), 0x0002);
        signature.CopyTo(table, 8);
        // The table's file offset is the image length, 512, where it is appended; its size is the
        // padded length.
        BinaryPrimitives.WriteInt32LittleEndian(image.AsSpan(certificateEntry), image.Length);
        BinaryPrimitives.WriteInt32LittleEndian(image.AsSpan(certificateEntry + 4), table.Length);
        return [.. image, .. table];
    }
}
