using Lordatec.CloudDrive.Agent.Service.Integrity;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.CloudDrive.WebContracts.Integrity;
using Lordatec.CloudDrive.WebContracts.Upload;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

public sealed class IntegrityCheckTests
{
    [Fact]
    public async Task FileMissingInTheCloudIsReportedAsFinding()
    {
        using var vistaSoft = new VistaSoftLayout();
        var patient = Path.Combine(vistaSoft.ImagesPath, Guid.NewGuid().ToString());
        Directory.CreateDirectory(patient);
        var imageName = Guid.NewGuid() + ".dcm";
        await File.WriteAllBytesAsync(Path.Combine(patient, imageName), [1, 2, 3]);

        string[]? checkedPaths = null;
        int? reportedFindings = null;
        await using var cloud = new FakeCloud(app =>
        {
            // The cloud holds none of the files it is asked about.
            app.MapPost(IntegrityRoutes.CheckFilesTemplate, (CheckFilesBody body) =>
            {
                checkedPaths = body.PathNames;
                return Results.Json(body.PathNames.ToDictionary(p => p, _ => (FileUploadInfo?)null));
            });
            app.MapPost(IntegrityRoutes.FinalizeTemplate, (int findings) =>
            {
                reportedFindings = findings;
                return Results.Json(new FinalizeCheckReply { Files = [], IsComplete = true });
            });
            app.MapPost("custom-backup/prepare-check", () => Results.Json(Array.Empty<object>()));
        });
        using var service = new ServiceHarness(cloud, vistaSoft);
        service.Get<VistaSoft.VistaSoftSourceFileProvider>().Initialize();

        await service.Send(new RunIntegrityCheck.Request());

        var pathName = Path.Combine(vistaSoft.InstitutionUid.ToString("N"), "Images", Path.GetFileName(patient), imageName);
        Assert.Equal([pathName], checkedPaths);
        Assert.Equal(1, reportedFindings);
        using var scope = service.Scopes.CreateScope();
        var backupFile = await scope.ServiceProvider.GetRequiredService<IRepository<BackupFile>>().GetByPathName(pathName);
        Assert.False(backupFile!.IsUploaded);
    }
}
