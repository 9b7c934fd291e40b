using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.5.119.9565")]
[ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    /// <summary>
    /// The build configuration of the assembly.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>
    /// The file version of the assembly.
    /// </summary>
    internal const string AssemblyFileVersion = "2.0.3.239";

    /// <summary>
    /// The informational version of the assembly.
    /// </summary>
    internal const string AssemblyInformationalVersion = "2.0.3.239-beta+a58e9b29af";

    /// <summary>
    /// The name of the assembly.
    /// </summary>
    internal const string AssemblyName = "CMS.HotPlug.Core";

    /// <summary>
    /// The title of the assembly.
    /// </summary>
    internal const string AssemblyTitle = "CMS.HotPlug.Core";

    /// <summary>
    /// The version of the assembly.
    /// </summary>
    internal const string AssemblyVersion = "2.0.0.0";

    /// <summary>
    /// The commit ID of the current source code.
    /// </summary>
    internal const string GitCommitId = "a58e9b29af43aee42a1976223d3ffd7fc677b94a";

    /// <summary>
    /// The date of the commit.
    /// </summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(638234296730000000L, System.DateTimeKind.Utc);

    /// <summary>
    /// Whether the build is a prerelease
    /// </summary>
    internal const bool IsPrerelease = true;

    /// <summary>
    /// Whether the build is a public release
    /// </summary>
    internal const bool IsPublicRelease = false;

    /// <summary>
    /// The root namespace of this project.
    /// </summary>
    internal const string RootNamespace = "CMS.HotPlug.Core";
}
