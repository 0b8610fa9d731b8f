/*
 * Defines the .NET runtime prerequisites the bundle installs before the main package: the Windows
 * Desktop and ASP.NET Core x64 runtimes. Each asset carries a detect condition that searches for
 * that runtime's runtimeconfig.json under the 64-bit Program Files dotnet folder. If the file is
 * found, the runtime counts as installed. BundleBuilder passes both assets to
 * PrerequisitePackages.
 */
using Lordatec.Installer.Builder;
using WixSharp.Bootstrapper;

namespace Lordatec.CloudDrive.Installer.Builder
{
   public sealed class Assets
   {
      /// <summary>
      /// The version string appears in the installer file name and in the detect path, so a runtime
      /// version bump must change all three strings together.
      /// </summary>
      public static readonly Asset
         WindowsDesktopRuntimeX64 = CreateDotNetAsset("WindowsDesktopRuntimeX64", "windowsdesktop-runtime", "10.0.11",
            "windowsdesktop-runtime-10.0.11-win-x64.exe",
            @"[ProgramFiles64Folder]dotnet\shared\Microsoft.WindowsDesktop.App\10.0.11\Microsoft.WindowsDesktop.App.runtimeconfig.json"),
         AspnetRuntimeX64 = CreateDotNetAsset("AspnetRuntimeX64", "aspnetcore-runtime", "10.0.11",
            "aspnetcore-runtime-10.0.11-win-x64.exe",
            @"[ProgramFiles64Folder]dotnet\shared\Microsoft.AspNetCore.App\10.0.11\Microsoft.AspNetCore.App.runtimeconfig.json");

      private static DotNetAsset CreateDotNetAsset(string id, string packageName, string version, string file, string detectConditionPath)
      {
         return new DotNetAsset(
            id,
            packageName,
            version,
            file,
            null,
            CreateFileSearchCondition(id + "Installed", detectConditionPath));
      }

      /// <summary>
      /// The search writes a true or false existence result into a bundle variable of the same
      /// name, for example WindowsDesktopRuntimeX64Installed, which then serves as the package's
      /// detect condition.
      /// </summary>
      private static DetectCondition CreateFileSearchCondition(string name, string path)
      {
         return new DetectCondition(
            name,
            new UtilFileSearch
            {
               Path = path,
               Result = SearchResult.exists,
               Variable = name
            });
      }
   }
}
