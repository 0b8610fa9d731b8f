namespace Lordatec.CloudDrive.Agent.Tray;

using System.CodeDom.Compiler;

/// <summary>
/// Strongly-typed access to values defined in an MSBuild project.
/// </summary>
[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.10.91.57434"), System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
static class ThisAssembly
{
    /// <summary>
    /// Gets the value of the AssemblyConfiguration property.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";
    /// <summary>
    /// Gets the value of the AssemblyFileVersion property.
    /// </summary>
    internal const string AssemblyFileVersion = "26.10.2.60588";
    /// <summary>
    /// Gets the value of the AssemblyInformationalVersion property.
    /// </summary>
    internal const string AssemblyInformationalVersion = "26.10.2+ecac1a8a27";
    /// <summary>
    /// Gets the value of the AssemblyName property.
    /// </summary>
    internal const string AssemblyName = "Lordatec.CloudDrive.Agent.Tray";
    /// <summary>
    /// Gets the value of the AssemblyTitle property.
    /// </summary>
    internal const string AssemblyTitle = "VistaSoft Cloud Drive";
    /// <summary>
    /// Gets the value of the AssemblyVersion property.
    /// </summary>
    internal const string AssemblyVersion = "26.10.0.0";
    /// <summary>
    /// Gets the value of the GitCommitId property.
    /// </summary>
    internal const string GitCommitId = "ecac1a8a27903c3d0faeae15abd9d41a3021ecdb";
    /// <summary>
    /// Gets the value of the IsPrerelease property.
    /// </summary>
    internal const bool IsPrerelease = false;
    /// <summary>
    /// Gets the value of the IsPublicRelease property.
    /// </summary>
    internal const bool IsPublicRelease = true;
    /// <summary>
    /// Gets the value of the RootNamespace property.
    /// </summary>
    internal const string RootNamespace = "Lordatec.CloudDrive.Agent.Tray";
    /// <summary>
    /// Gets the value of the GitCommitAuthorDate property.
    /// </summary>
    internal static readonly global::System.DateTime GitCommitAuthorDate = new(639282576320000000, global::System.DateTimeKind.Utc);
    /// <summary>
    /// Gets the value of the GitCommitDate property.
    /// </summary>
    internal static readonly global::System.DateTime GitCommitDate = new(639282576320000000, global::System.DateTimeKind.Utc);
}
