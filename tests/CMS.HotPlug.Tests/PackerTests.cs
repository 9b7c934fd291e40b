/*
 * Runs the built Packer DLL as a child process through dotnet, with a temporary working folder and
 * answers piped to standard input. A first run answered "y" (or "y --siot") writes
 * hotplugsprofile.json. A later run answered with a blank line packs the folder into a .cmsplugs
 * zip. The tests then check the profile, the archive entries and how a device.zip becomes a
 * plugin. They also check that nothing lands outside the working folder, even when packing fails.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using CMS.HotPlug.Core.Models.Siot;

namespace CMS.HotPlug.Tests;

/// <summary>
/// Runs the built Packer as its users do: in a folder of plugin folders, answers on standard input.
/// </summary>
public class PackerTests
{
    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens; these folders are never deleted.
    /// </summary>
    internal static string NewFolder()
    {
        var dir = Path.Combine(Path.GetTempPath(), "hotplug-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    static string RunPacker(string workDir, string answers)
    {
        // The packer DLL must sit beside the test assembly for this path to resolve.
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "CMS.HotPlug.Packer.dll"))
        {
            WorkingDirectory = workDir,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            StandardOutputEncoding = Encoding.UTF8,
        };
        using var process = Process.Start(start)!;
        process.StandardInput.Write(answers);
        // Closing input makes any further prompt read end of input instead of waiting forever.
        process.StandardInput.Close();
        // Output is drained before waiting, since a child that fills the pipe buffer would block
        // and never exit.
        var output = process.StandardOutput.ReadToEnd();
        // Waits up to 60 seconds and shows the packer's output if it times out.
        Assert.True(process.WaitForExit(60000), output);
        return output;
    }

    /// <summary>
    /// Each plugin has a top-level file and a nested one, so the archive checks can see that
    /// subfolders are kept.
    /// </summary>
    static string PluginFolders(params string[] names)
    {
        var dir = NewFolder();
        foreach (var name in names)
        {
            Directory.CreateDirectory(Path.Combine(dir, name, "sub"));
            File.WriteAllText(Path.Combine(dir, name, name + ".txt"), name);
            File.WriteAllText(Path.Combine(dir, name, "sub", "nested.txt"), name);
        }
        return dir;
    }

    /// <summary>
    /// The caller picks the package name and one extra entry path, which may climb out of the
    /// plugin folder.
    /// </summary>
    static void SiotZip(string dir, string name, string extraEntry)
    {
        using var zip = ZipFile.Open(Path.Combine(dir, "device.zip"), ZipArchiveMode.Create);
        var files = new Dictionary<string, string>
        {
            ["X_Plugin_Info.json"] = $$"""{"pluginName":"{{name}}","pluginVersion":"2.1","pluginType":"energy"}""",
            [name + ".json"] = "{}",
            [extraEntry] = "driver",
        };
        foreach (var file in files)
        {
            using var writer = new StreamWriter(zip.CreateEntry(file.Key).Open());
            writer.Write(file.Value);
        }
    }

    static SiotProfile ReadProfile(string json) => JsonSerializer.Deserialize<SiotProfile>(json)!;

    [Fact]
    public void StartingProfile_FollowsTheAnswer()
    {
        foreach (var answer in new[] { "y", "y --siot", "n" })
        {
            var dir = PluginFolders("A", "B");
            // An empty device.zip is enough here: only its name is expected in Siot.ZipPackages.
            File.WriteAllText(Path.Combine(dir, "device.zip"), "");

            var output = RunPacker(dir, answer + "\n\n");

            var profilePath = Path.Combine(dir, "hotplugsprofile.json");
            if (answer == "n")
            {
                Assert.False(File.Exists(profilePath), output);
                continue;
            }
            var profile = ReadProfile(File.ReadAllText(profilePath));
            Assert.Equal(new[] { "A", "B" }, profile.HotPlugs.Select(o => o.HotPlugName).Order());
            // Ids are the name plus "_00001" or "_00002", for example A_00002, in no fixed order.
            Assert.All(profile.HotPlugs, o => Assert.Matches("^" + o.HotPlugName + "_0000[12]$", o.HotPlugId));
            if (answer == "y")
            {
                Assert.Null(profile.Siot);
            }
            else
            {
                Assert.Equal(new[] { "device.zip" }, profile.Siot.ZipPackages);
            }
        }
    }

    [Fact]
    public void Pack_ZipsEachListedPluginWithItsProfile()
    {
        var dir = PluginFolders("A", "B");
        RunPacker(dir, "y\n\n");

        // The profile already exists, so the blank answer packs.
        RunPacker(dir, "\n");

        var package = Assert.Single(Directory.GetFiles(dir, "*.cmsplugs"));
        // The package name is CMS.HotPlugs_ followed by exactly 12 digits.
        Assert.Matches(@"^CMS\.HotPlugs_\d{12}\.cmsplugs$", Path.GetFileName(package));
        using var archive = ZipFile.OpenRead(package);
        // Entry names use forward slashes, and the profile sits at the archive root.
        Assert.Equal(
            new[] { "A/A.txt", "A/sub/nested.txt", "B/B.txt", "B/sub/nested.txt", "hotplugsprofile.json" },
            archive.Entries.Select(o => o.FullName).Order());
        using var reader = new StreamReader(archive.GetEntry("hotplugsprofile.json")!.Open());
        Assert.Equal(new[] { "A", "B" }, ReadProfile(reader.ReadToEnd()).HotPlugs.Select(o => o.HotPlugName).Order());
    }

    [Fact]
    public void SiotPack_UnpacksTheZipIntoAPluginThenPutsTheFolderBack()
    {
        var dir = PluginFolders("A");
        SiotZip(dir, "Meter", "lib/driver.dll");
        RunPacker(dir, "y --siot\n\n");
        var profilePath = Path.Combine(dir, "hotplugsprofile.json");
        var profileBefore = File.ReadAllText(profilePath);

        var output = RunPacker(dir, "\n");

        var package = Assert.Single(Directory.GetFiles(dir, "*.cmsplugs"));
        using var archive = ZipFile.OpenRead(package);
        var entries = archive.Entries.Select(o => o.FullName).ToList();
        // name.json goes under plugins/cms.plugin.variable/protocols, the other entries under
        // ref-bin/siot, and the original zip under ref-bin/siot/plugin_zip.
        Assert.Contains("Meter/plugins/cms.plugin.variable/protocols/Meter.json", entries);
        Assert.Contains("Meter/ref-bin/siot/X_Plugin_Info.json", entries);
        Assert.Contains("Meter/ref-bin/siot/lib/driver.dll", entries);
        Assert.Contains("Meter/ref-bin/siot/plugin_zip/device.zip", entries);
        Assert.Contains("A/A.txt", entries);
        using var reader = new StreamReader(archive.GetEntry("hotplugsprofile.json")!.Open());
        // The id comes from pluginName, while version and category come from X_Plugin_Info.json.
        var meter = Assert.Single(ReadProfile(reader.ReadToEnd()).HotPlugs, o => o.HotPlugId == "Meter");
        Assert.Equal(("2.1", "energy"), (meter.Version, meter.Category));
        // Packing must restore the profile on disk and remove the temporary Meter folder.
        Assert.Equal(profileBefore, File.ReadAllText(profilePath));
        Assert.False(Directory.Exists(Path.Combine(dir, "Meter")), output);
    }

    [Fact]
    public void SiotPack_WritesNothingOutsideTheFolderAndPutsItBackWhenThePackFails()
    {
        // A package named "..", an entry that climbs out of the plugin, and a build that fails on a missing folder.
        foreach (var (name, entry, dropFolder) in new[] { ("..", "lib/driver.dll", false), ("Meter", "../../../../escape.txt", false), ("Meter", "lib/driver.dll", true) })
        {
            var outer = NewFolder();
            // Nesting work inside outer lets the test see anything written beside it.
            var dir = Path.Combine(outer, "work");
            Directory.CreateDirectory(Path.Combine(dir, "A"));
            File.WriteAllText(Path.Combine(dir, "A", "A.txt"), "A");
            SiotZip(dir, name, entry);
            RunPacker(dir, "y --siot\n\n");
            var profilePath = Path.Combine(dir, "hotplugsprofile.json");
            var profileBefore = File.ReadAllText(profilePath);
            if (dropFolder)
            {
                // The profile still lists A after this, so the build meets a missing folder.
                Directory.Delete(Path.Combine(dir, "A"), true);
            }

            var output = RunPacker(dir, "\n");

            Assert.Contains("打包失败", output);
            // A package named ".." or an entry climbing four levels would otherwise leave files in
            // outer or above it.
            Assert.Equal(new[] { "work" }, Directory.GetFileSystemEntries(outer).Select(Path.GetFileName));
            Assert.Equal(profileBefore, File.ReadAllText(profilePath));
            if (dropFolder)
            {
                // Even on failure, the unpacked plugin folder must be gone.
                Assert.False(Directory.Exists(Path.Combine(dir, "Meter")), output);
            }
        }
    }
}
