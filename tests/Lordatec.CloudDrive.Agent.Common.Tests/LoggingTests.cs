using Lordatec.CloudDrive.Agent.Common.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Lordatec.CloudDrive.Agent.Common.Tests;

/// <summary>
/// Logging set up as the service and the tray do it: UseLog4NetLogging on the host builder, loggers
/// from the container.
/// </summary>
public class LoggingTests
{
    [Fact]
    public void LoggersWriteToTheAppLogUnderTheDataFolder()
    {
        // "Data" beside the executable, as the tray has it in Development.
        var dataRoot = Path.Combine(AppContext.BaseDirectory, "Data");
        if (Directory.Exists(dataRoot))
            Directory.Delete(dataRoot, true);
        var builder = Host.CreateApplicationBuilder();
        builder.UseLog4NetLogging(dataRoot, "CloudDriveTest");
        var services = builder.Build().Services;

        services.GetRequiredService<Logging.ILogger<LoggingTests>>().WarnFormat("Disk {0} is {1} full", "C:", "95%");
        // Microsoft.Extensions.Logging is redirected into the same log.
        services.GetRequiredService<Microsoft.Extensions.Logging.ILogger<LoggingTests>>().LogError("Upload of {File} failed", "a.dcm");

        using var stream = new FileStream(Path.Combine(dataRoot, "DiagnosticLogs", "CloudDriveTest.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        var lines = new StreamReader(stream).ReadToEnd().Split('\n');
        Assert.Contains(lines, l => l.Contains("CloudDriveTest") && l.Contains("WARN") && l.Contains("Common.Tests.LoggingTests Disk C: is 95% full"));
        Assert.Contains(lines, l => l.Contains("ERROR") && l.Contains("[0] Upload of a.dcm failed"));
    }
}
