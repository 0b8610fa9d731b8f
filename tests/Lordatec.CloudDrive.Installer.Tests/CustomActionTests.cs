/*
 * Calls the installer's custom actions directly, each with a Session built from a property string,
 * and checks what they change on the machine. The certificate test records the personal store's
 * thumbprints before the action and picks out the new long-lived certificate afterwards. That
 * certificate must be found by subject, chain to its own copy in the Root store and carry a
 * private key, and it is then removed from both stores. The folder test builds a temporary tree of
 * data and install folders and runs the uninstall action with and without an upgrading product
 * code.
 */
using System.Security.Cryptography.X509Certificates;
using Lordatec.CloudDrive.Installer.Builder.CustomActions;
using WixToolset.Dtf.WindowsInstaller;

namespace Lordatec.CloudDrive.Installer.Tests;

public class CustomActionTests
{
    [Fact]
    public void BuildCertificate_makes_the_https_certificate_the_service_finds_as_valid_with_its_key()
    {
        // The certificate is looked for in this location, so the action has to write to the same
        // one for the before/after comparison to find it.
        var location = OperatingSystem.IsWindows() ? StoreLocation.LocalMachine : StoreLocation.CurrentUser;
        using var personal = new X509Store(StoreName.My, location);
        using var trusted = new X509Store(StoreName.Root, location);
        personal.Open(OpenFlags.ReadWrite);
        trusted.Open(OpenFlags.ReadWrite);
        // This snapshot of existing thumbprints means only certificates added by the action are
        // counted and later removed.
        var before = personal.Certificates.Select(c => c.Thumbprint).ToHashSet();

        var result = OnInstall.BuildCertificate(new Session(""));

        personal.Close();
        personal.Open(OpenFlags.ReadWrite);
        trusted.Close();
        trusted.Open(OpenFlags.ReadWrite);
        // The installer's certificate lasts ten years; the service tests' make-cert.sh may add its own two-year one meanwhile.
        var created = personal.Certificates.Where(c => !before.Contains(c.Thumbprint) && c.NotAfter > DateTime.Now.AddYears(9)).ToList();
        try
        {
            Assert.Equal(ActionResult.Success, result);
            // Assert.Single fails if the action made no long-lived certificate, or more than one.
            var certificate = Assert.Single(created);
            // Found as the service's Kestrel looks it up, by subject, and valid through its copy in the Root store; checked
            // against that copy alone, since another root of the same name on this machine may be taken for its issuer.
            Assert.Contains(certificate, personal.Certificates.Find(X509FindType.FindBySubjectName, "VistaSoftCloudDrive", validOnly: false));
            // The Root store must hold exactly one certificate with the same thumbprint, that is,
            // the same self-signed certificate.
            var root = Assert.Single(trusted.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, validOnly: false));
            // CustomRootTrust ignores the machine's other roots and NoCheck skips revocation
            // lookups, so Build succeeds only through the single root added next.
            using var chain = new X509Chain { ChainPolicy = { TrustMode = X509ChainTrustMode.CustomRootTrust, RevocationMode = X509RevocationMode.NoCheck } };
            chain.ChainPolicy.CustomTrustStore.Add(root);
            Assert.True(chain.Build(certificate));
            Assert.True(certificate.HasPrivateKey);
        }
        finally
        {
            // Each created certificate is removed from both stores even when an assertion failed,
            // so repeated runs start from the same state.
            foreach (var certificate in created)
            {
                personal.Remove(certificate);
                trusted.Remove(certificate);
            }
        }
    }

    [Theory]
    [InlineData("", false)]
    [InlineData("{C2CC19EF-4CB9-4648-9424-30ED718FB892}", true)]
    public void DeleteFoldersOnUninstall_removes_the_data_and_install_folders_but_not_when_an_upgrade_removes_the_product(
        string upgradingProductCode, bool kept)
    {
        // A fresh temporary root holds the parent folders, so the test can check that only the
        // product folders themselves are deleted.
        var root = Directory.CreateTempSubdirectory().FullName;
        var dataDir = Path.Combine(root, "Data", "VistaSoft Cloud Drive");
        var installDir = Path.Combine(root, "Programs", "VistaSoft Cloud Drive");
        Directory.CreateDirectory(Path.Combine(dataDir, "Restic"));
        File.WriteAllText(Path.Combine(dataDir, "cloud-drive.db"), "db");
        Directory.CreateDirectory(installDir);
        File.WriteAllText(Path.Combine(installDir, "CloudDriveService.log"), "log");
        try
        {
            // With an empty UPGRADINGPRODUCTCODE both folders must go. With a product code set, as
            // when an upgrade removes the old product, both must stay.
            var result = OnUninstall.DeleteFoldersOnUninstall(new Session($"INSTALLDIR={installDir};DATADIR={dataDir};UPGRADINGPRODUCTCODE={upgradingProductCode};REMOVE=ALL"));

            Assert.Equal(ActionResult.Success, result);
            Assert.Equal(kept, Directory.Exists(dataDir));
            Assert.Equal(kept, Directory.Exists(installDir));
            // The parent Data folder must survive in either case.
            Assert.True(Directory.Exists(Path.Combine(root, "Data")));
        }
        finally
        {
            // The recursive delete clears whatever the action left behind.
            Directory.Delete(root, true);
        }
    }
}
