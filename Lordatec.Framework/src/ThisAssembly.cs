/*
 * Exposes build and version metadata as internal constants for code in this assembly. Const values
 * are copied into the referencing code at build time. The two DateTime values are static readonly
 * because DateTime cannot be const.
 */
using System;

/// <summary>
/// ExcludeFromCodeCoverage keeps this class out of coverage reports.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.10.91.57434")]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    internal const string AssemblyInformationalVersion = "3.0.45+c86f00f2e6";
    internal const string AssemblyFileVersion = "3.0.45.51311";
    internal const string AssemblyVersion = "3.0.0.0";
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = true;
    internal const string GitCommitId = "c86f00f2e60503caec5488e1b0422b8ac69bb0cc";
    /// <summary>
    /// Built from a tick count, with DateTimeKind.Utc set explicitly.
    /// </summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(639282542810000000, System.DateTimeKind.Utc);
    internal static readonly System.DateTime GitCommitAuthorDate = new System.DateTime(639282542810000000, System.DateTimeKind.Utc);
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyName = "Lordatec.Framework";
    internal const string AssemblyTitle = "Lordatec.Framework";
    internal const string RootNamespace = "Lordatec.Framework";
}
