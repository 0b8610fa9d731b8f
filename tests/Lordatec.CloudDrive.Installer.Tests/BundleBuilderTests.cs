/*
 * Builds the product's bundle and MSI, then loads the files written at the .exe and .msi paths as
 * WiX XML and checks them. The bundle's Chain must list the two runtime packages and then the
 * product package, which must point at the MSI. In the MSI, each sc.exe command line for the agent
 * service sits in a SetProperty element. That element's Id is the Action of a Custom element,
 * whose Condition decides whether the command runs on install or on full removal. The finally
 * block deletes both generated files, and deletes the libs folder only if nothing else is left in
 * it.
 */
using System.Xml.Linq;
using Lordatec.CloudDrive.Installer.Bootstrapper;
using Lordatec.CloudDrive.Installer.Builder;

namespace Lordatec.CloudDrive.Installer.Tests;

public class BundleBuilderTests
{
    private static readonly XNamespace Wix = "http://wixtoolset.org/schemas/v4/wxs";

    [Fact]
    public void The_bundle_chains_the_runtimes_before_the_msi_that_creates_starts_and_deletes_the_service()
    {
        var product = CloudDriveBootstrapper.ProductInfo;
        // Where the builder puts its output: "libs" beside the workspace, three folders above its assembly.
        var libs = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(CloudDriveBootstrapper).Assembly.Location)!, "..", "..", "..", "..", "libs"));
        // Both paths come from the installer name. The MSI path is later compared with the
        // bundle's SourceFile, so the two must resolve to the same full path.
        var bundlePath = Path.Combine(libs, product.InstallerName + "-Installer.exe");
        var msiPath = Path.Combine(libs, product.InstallerName + "-Installer.msi");
        try
        {
            new BundleBuilder(product).Build();

            // Single() fails the test if the bundle has no Chain or more than one, and Elements()
            // keeps the packages in the order they were written.
            var chain = XDocument.Load(bundlePath).Descendants(Wix + "Chain").Single().Elements().ToList();
            Assert.Equal(["WindowsDesktopRuntimeX64", "AspnetRuntimeX64", product.PackageId], chain.Select(p => (string)p.Attribute("Id")!));
            // chain[2] is the product package; GetFullPath turns a relative SourceFile into a full
            // path before the comparison.
            Assert.Equal(msiPath, Path.GetFullPath((string)chain[2].Attribute("SourceFile")!));

            var msi = XDocument.Load(msiPath);
            // The dictionary is keyed by Action, so ToDictionary throws if two Custom elements
            // share one.
            var conditions = msi.Descendants(Wix + "Custom").ToDictionary(c => (string)c.Attribute("Action")!, c => (string)c.Attribute("Condition")!);
            // Finds the SetProperty whose value starts with the sc.exe command for the agent
            // service, and returns the condition of the Custom action named by its Id. First
            // throws if no such command exists.
            string ConditionOf(string command) => conditions[(string)msi.Descendants(Wix + "SetProperty")
                .First(p => ((string)p.Attribute("Value")!).StartsWith($"\"sc.exe\" {command} \"{product.AgentServiceName}\"")).Attribute("Id")!];
            Assert.Equal("NOT (REMOVE=\"ALL\")", ConditionOf("create"));
            Assert.Equal("NOT (REMOVE=\"ALL\")", ConditionOf("start"));
            // Delete runs only on full removal; create and start run on any pass that is not a
            // full removal.
            Assert.Equal("REMOVE=\"ALL\"", ConditionOf("delete"));
            // sc.exe takes each option's value after a space: "start= auto".
            var create = msi.Descendants(Wix + "SetProperty").Select(p => (string)p.Attribute("Value")!).First(v => v.StartsWith("\"sc.exe\" create "));
            Assert.Contains(" binpath= \"", create);
            Assert.Contains($" DisplayName= \"{product.AgentDisplayName}\"", create);
            Assert.EndsWith(" start= auto", create);
        }
        finally
        {
            File.Delete(bundlePath);
            File.Delete(msiPath);
            // The folder is removed only when it is empty, so entries this test did not make
            // survive.
            if (Directory.Exists(libs) && !Directory.EnumerateFileSystemEntries(libs).Any())
            {
                Directory.Delete(libs);
            }
        }
    }
}
