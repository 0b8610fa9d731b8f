using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
[GeneratedCode(tool: "Nerdbank.GitVersioning.Tasks", version: "3.10.91.57434")]
internal static class ThisAssembly
{
    /// <summary>The version string that includes semantic version information.</summary>
    internal const string AssemblyInformationalVersion = "3.0.45+c86f00f2e6";

    /// <summary>The build configuration.</summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>The file version.</summary>
    /// <remarks>This should translate to the <c>$(FileVersion)</c> property in MSBuild.</remarks>
    internal const string AssemblyFileVersion = "3.0.45.51311";

    /// <summary>The assembly version.</summary>
    internal const string AssemblyVersion = "3.0.0.0";

    /// <summary>The full Git commit hash that resulted in the build of this assembly.</summary>
    internal const string GitCommitId = "c86f00f2e60503caec5488e1b0422b8ac69bb0cc";

    /// <summary>The author date of the HEAD Git commit that resulted in the build of this assembly.</summary>
    internal static readonly System.DateTime GitCommitAuthorDate = new System.DateTime(639282542810000000L, System.DateTimeKind.Utc);

    /// <summary>The date of the HEAD Git commit that resulted in the build of this assembly.</summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(639282542810000000L, System.DateTimeKind.Utc);

    /// <summary>Indicates whether the current version is a prerelease.</summary>
    internal const bool IsPrerelease = false;

    /// <summary>Indicates whether the current version is a public release.</summary>
    internal const bool IsPublicRelease = true;

    /// <summary>The name of the assembly.</summary>
    internal const string AssemblyName = "Lordatec.Framework.Common";

    /// <summary>The title of the assembly.</summary>
    internal const string AssemblyTitle = "Lordatec.Framework.Common";

    /// <summary>The namespace expected for types defined in this project.</summary>
    internal const string RootNamespace = "Lordatec.Framework.Common";
}
