using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.10.91.57434")]
[ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    /// <summary>
    /// A build-time constant representing the build configuration (i.e. Debug or Release).
    /// </summary>
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyFileVersion = "3.0.45.51311";
    internal const string AssemblyInformationalVersion = "3.0.45+c86f00f2e6";
    internal const string AssemblyName = "Lordatec.Framework.Presentation";
    internal const string AssemblyTitle = "Lordatec.Framework.Presentation";
    internal const string AssemblyVersion = "3.0.0.0";
    internal const string GitCommitId = "c86f00f2e60503caec5488e1b0422b8ac69bb0cc";
    /// <summary>
    /// Whether the build is a prerelease.
    /// </summary>
    internal const bool IsPrerelease = false;
    /// <summary>
    /// Whether the build is eligible for central publishing and is safe to share with the general public.
    /// </summary>
    internal const bool IsPublicRelease = true;
    internal const string RootNamespace = "Lordatec.Framework.Presentation";
    /// <summary>The date of the commit in "o" (invariant, round-trippable) format.</summary>
    internal static readonly DateTime GitCommitAuthorDate = new DateTime(639282542810000000, DateTimeKind.Utc);

    /// <summary>The date of the commit in "o" (invariant, round-trippable) format.</summary>
    internal static readonly DateTime GitCommitDate = new DateTime(639282542810000000, DateTimeKind.Utc);
}
