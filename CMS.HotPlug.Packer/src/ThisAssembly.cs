[System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.5.119.9565")]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    /// <summary>
    /// The version associated with this release.
    /// </summary>
    internal const string AssemblyInformationalVersion = "2.0.3.239-beta+a58e9b29af";

    /// <summary>
    /// The name of the current project.
    /// </summary>
    internal const string AssemblyTitle = "CMS.HotPlug.Packer";

    /// <summary>
    /// The name of the current project.
    /// </summary>
    internal const string AssemblyName = "CMS.HotPlug.Packer";

    internal const string AssemblyVersion = "2.0.0.0";

    internal const string AssemblyFileVersion = "2.0.3.239";

    internal const string AssemblyConfiguration = "Release";

    /// <summary>
    /// The name of the root namespace of the assembly.
    /// </summary>
    internal const string RootNamespace = "CMS.HotPlug.Packer";

    /// <summary>
    /// Whether the release is publicly released or is a prerelease.
    /// </summary>
    internal const bool IsPublicRelease = false;

    /// <summary>
    /// Whether the release is a prerelease.
    /// </summary>
    internal const bool IsPrerelease = true;

    /// <summary>
    /// The commit ID for the source that this build was produced with.
    /// </summary>
    internal const string GitCommitId = "a58e9b29af43aee42a1976223d3ffd7fc677b94a";

    /// <summary>
    /// The commit date for the source that this build was produced with.
    /// </summary>
    internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(638234296730000000, global::System.DateTimeKind.Utc);
}
