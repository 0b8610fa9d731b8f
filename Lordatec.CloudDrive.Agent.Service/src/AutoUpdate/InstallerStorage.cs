/*
 * Writes a downloaded installer to a fixed file under the data root, checks its executable
 * signature, and starts it quietly if the signature is valid. Creating and deleting the file each
 * retry up to five times with doubling waits, so a briefly locked file does not fail at once. The
 * process launcher can be injected and defaults to Process.Start.
 */
using System.Diagnostics;

namespace Lordatec.CloudDrive.Agent.Service.AutoUpdate;

public sealed class InstallerStorage
{
    public interface ICheckFileSignature
    {
        bool ValidateSigningOfExecutable(string filePath);
    }

    public InstallerStorage(string dataRootPath, ICheckFileSignature checkFileSignature, Action<ProcessStartInfo>? startProcess = null)
    {
        _checkFileSignature = checkFileSignature;
        _installerFileLocation = Path.Combine(dataRootPath, "VistaSoft-Cloud-Drive-Installer.exe");
        _startProcess = startProcess ?? (info => Process.Start(info));
    }

    private ICheckFileSignature _checkFileSignature;
    private readonly string _installerFileLocation;
    private readonly Action<ProcessStartInfo> _startProcess;

    public async Task SaveAndRunInstaller(Stream download)
    {
        try
        {
            // Both streams are disposed before the signature check, so the file is complete and
            // closed when it is validated and run.
            await using (download)
            await using (FileStream fileStream = CreateFileWithRetry(_installerFileLocation))
            {
                await download.CopyToAsync(fileStream);
            }
        }
        catch (Exception)
        {
            // A partially written file is removed before the error propagates.
            DeleteExistingInstaller();
            throw;
        }

        if (_checkFileSignature.ValidateSigningOfExecutable(_installerFileLocation))
        {
            var info = new ProcessStartInfo
            {
                FileName = _installerFileLocation,
                CreateNoWindow = true,
                Arguments = "/q", // "/quiet" does not work, but "/q"! https://github.com/wixtoolset/issues/issues/7050
                UseShellExecute = false, // might help with some windows versions: https://github.com/dotnet/runtime/issues/108166#issuecomment-3120907823
            };

            _startProcess(info);
        } else
        {
            // The file is removed before throwing, so no unverified installer stays at the fixed
            // path.
            File.Delete(_installerFileLocation);
            throw new InvalidOperationException("Installer has no valid signature!");
        }
    }

    public bool DeleteExistingInstaller()
    {
        // Returns false both when there is no file and when every delete attempt fails.
        if (!File.Exists(_installerFileLocation)) return false;

        // Five failures wait 250+500+1000+2000+4000 = 7750 ms in total before giving up.
        const int retryCount = 5;
        int replayPeriodInMs = 250;

        for (int index = 1; index <= retryCount; index++)
        {
            try
            {
                File.Delete(_installerFileLocation);
                return true;
            }
            catch (Exception)
            {
                Thread.Sleep(replayPeriodInMs);
                replayPeriodInMs *= 2;
            }
        }

        return false;
    }

    private static FileStream CreateFileWithRetry(string path)
    {
        const int retryCount = 5;
        int replayPeriodInMs = 250;

        Exception? lastError = null;
        for (int index = 1; index <= retryCount; index++)
        {
            try
            {
                return File.Create(path);
            }
            catch (Exception e)
            {
                lastError = e;
                Thread.Sleep(replayPeriodInMs);
                replayPeriodInMs *= 2;
            }
        }
        // The loop leaves only by returning or after five caught failures, so lastError is always
        // set here.
        throw lastError!;
    }
}
