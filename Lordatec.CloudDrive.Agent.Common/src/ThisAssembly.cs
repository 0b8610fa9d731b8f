using System;

[System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.10.91.57434")]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ThisAssembly {
	internal const string AssemblyConfiguration = "Release";
	internal const string AssemblyFileVersion = "26.10.2.60588";
	internal const string AssemblyInformationalVersion = "26.10.2+ecac1a8a27";
	internal const string AssemblyName = "Lordatec.CloudDrive.Agent.Common";
	internal const string AssemblyTitle = "Lordatec.CloudDrive.Agent.Common";
	internal const string AssemblyVersion = "26.10.0.0";
	internal const string GitCommitId = "ecac1a8a27903c3d0faeae15abd9d41a3021ecdb";
	internal const bool IsPrerelease = false;
	internal const bool IsPublicRelease = true;
	internal const string RootNamespace = "Lordatec.CloudDrive.Agent.Common";
	internal static readonly DateTime GitCommitAuthorDate = new DateTime(639282576320000000L, DateTimeKind.Utc);
	internal static readonly DateTime GitCommitDate = new DateTime(639282576320000000L, DateTimeKind.Utc);
}
