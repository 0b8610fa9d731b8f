/*
 * Checks that install and data paths given in configuration are used both in the options
 * AddVistaSoftConfig hands back and in the bound IOptions, with no registry read. The registry
 * reader is a settable static delegate, and here it throws, so any registry access fails the test.
 */
using Lordatec.CloudDrive.Agent.Common.VistaSoft;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

namespace Lordatec.CloudDrive.Agent.Common.Tests;

public class VistaSoftOptionsTests
{
    [Fact]
    public void ConfiguredPathsAreTakenWithoutTouchingTheRegistry()
    {
        // The delegate is static and shared by every test in the process, so the original is saved
        // and restored in finally.
        var registry = VistaSoftOptions.RegistryGetValue;
        VistaSoftOptions.RegistryGetValue = (key, value, _) => throw new InvalidOperationException($"registry read {key} {value}");
        try
        {
            var builder = Host.CreateApplicationBuilder();
            builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["VistaSoft:InstallPath"] = "/srv/VistaSoft",
                ["VistaSoft:DataPath"] = "/srv/VistaSoftData",
            });
            builder.AddVistaSoftConfig(out var options);
            var bound = builder.Build().Services.GetRequiredService<IOptions<VistaSoftOptions>>().Value;

            Assert.Equal(("/srv/VistaSoft", "/srv/VistaSoftData"), (options.InstallPath, options.DataPath));
            Assert.Equal(("/srv/VistaSoft", "/srv/VistaSoftData"), (bound.InstallPath, bound.DataPath));
            // A configured install path keeps the data path as configured, even when that is none.
            Assert.Null(new VistaSoftOptions { InstallPath = "/srv/VistaSoft" }.DataPath);
        }
        finally
        {
            VistaSoftOptions.RegistryGetValue = registry;
        }
    }
}
