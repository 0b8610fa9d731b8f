using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Agent.Service.AutoUpdate;
using Lordatec.CloudDrive.Agent.Service.Lifecycle.Scheduler;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

public sealed class AutoUpdateTests
{
    [Theory]
    [InlineData("99.0.0.1", true)]
    [InlineData("1.0.0.0", false)]
    public async Task UpdateIsOfferedOnlyWhenTheCloudHasANewerVersion(string cloudVersion, bool offered)
    {
        var installerRequested = false;
        await using var cloud = new FakeCloud(app =>
        {
            app.MapGet("api/CheckVersion", (string appId, HttpRequest request) => Results.Json(new
            {
                ApplicationVersion = cloudVersion,
                DownloadLocation = $"{request.Scheme}://{request.Host}/installer.exe"
            }));
            app.MapGet("installer.exe", () =>
            {
                installerRequested = true;
                return Results.Bytes("MZ not signed"u8.ToArray());
            });
        });
        var installerFolder = Directory.CreateTempSubdirectory("installer-").FullName;
        var options = Options.Create(new AutoUpdateOptions { AutoUpdateEnabled = true });
        var updater = new AutoUpdater(options, new RequestScheduler(), new VersionApiClient(cloud.CreateClient(), options),
            new DownloadInstallerClient(new HttpClient()), new InstallerStorage(installerFolder, new FileSignatureChecker()),
            new Log4NetLogger<AutoUpdater>());

        var result = await updater.PerformUpdateCheckOnOutdated();

        Assert.True(result!.IsOutdated);
        Assert.Equal(offered ? Version.Parse(cloudVersion) : null, result.VersionInfo?.Version);
        Assert.Equal(offered, installerRequested);
        // An installer without a valid signature is not kept (nor started).
        Assert.Empty(Directory.GetFiles(installerFolder));
        Directory.Delete(installerFolder, true);
    }
}
