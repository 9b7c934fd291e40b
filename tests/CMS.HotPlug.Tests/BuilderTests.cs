/*
 * Checks the two package builders against files written into fresh temporary folders. The
 * directory builder reads a profile from a folder that holds plugin folders A and B. For each
 * faulty profile it must throw a plain Exception with an exact message and leave Profile null. The
 * registry builder test runs both the sync and async paths through one helper, and writes a
 * registry file plus per-plugin file lists under HOTPLUG_FILE_PATH.
 */
using System.Text.Json;
using CMS.HotPlug.Core;
using CMS.HotPlug.Core.Builders;
using CMS.HotPlug.Core.Enum;
using CMS.HotPlug.Core.Models;

namespace CMS.HotPlug.Tests;

public class BuilderTests
{
    [Fact]
    public void DirectoryBuild_StopsOnEachProfileFault()
    {
        // Case "c1" fails because only folders A and B exist, and the duplicate case uses two real
        // folder names so that the repeated id is the only fault.
        var cases = new (HotPlugInfo[] HotPlugs, string Message)[]
        {
            (new[] { Plugin(" ", "A") }, "插件ID不能为空"),
            (new[] { Plugin("a1", "") }, "Id:a1, 插件名称不能为空"),
            (new[] { Plugin("c1", "Missing") }, "Id:c1, 插件目录不存在"),
            (new[] { Plugin("a1", "A"), Plugin("a1", "B") }, "插件ID不能重复:a1"),
        };
        foreach (var (hotPlugs, message) in cases)
        {
            // Each case gets its own folder so a profile written by an earlier case cannot be read
            // by a later one.
            var dir = PackerTests.NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "A"));
            Directory.CreateDirectory(Path.Combine(dir, "B"));
            File.WriteAllText(Path.Combine(dir, PackageBuilder.PROFILE_NAME), JsonSerializer.Serialize(new Profile { HotPlugs = hotPlugs }));
            var builder = new DirectoryPackageBuilder(options => options.DirectoryPath = dir);

            // Assert.Throws matches the exact type, so a subclass of Exception would fail the
            // test.
            var error = Assert.Throws<Exception>(() => builder.Build());

            Assert.Equal(message, error.Message);
            Assert.Null(builder.Profile);
        }
    }

    static HotPlugInfo Plugin(string id, string name) =>
        new HotPlugInfo { HotPlugId = id, HotPlugName = name, Category = "c", Version = "1" };

    /// <summary>
    /// Lets the theory run the same assertions over Build and BuildAsync.
    /// </summary>
    static async Task<Package> Build(RegistryPackageBuilder builder, bool async) =>
        async ? await builder.BuildAsync() : builder.Build();

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task RegistryBuild_ReadsEntriesAndTheirFileLists(bool async)
    {
        var dir = PackerTests.NewFolder();
        var lists = Path.Combine(dir, PackageBuilder.HOTPLUG_FILE_PATH);
        Directory.CreateDirectory(lists);
        // p1 sets every field (1 maps to Abnormal, 2 to Invalid), p2 has no file list, and the
        // blank id has a list file named " ".
        File.WriteAllText(Path.Combine(dir, PackageBuilder.REGISTRY_NAME), """
            {"RegistryInfos":[
              {"HotPlugId":"p1","HotPlugName":"P1","Version":"1.0","HotPlugStatus":1,"HotPlugStatusMsg":"down","RegisterStatus":2},
              {"HotPlugId":"p2","HotPlugName":"P2"},
              {"HotPlugId":" ","HotPlugName":"Blank"}]}
            """);
        File.WriteAllLines(Path.Combine(lists, "p1"), new[] { "P1/a.dll", "P1/sub/b.json" });
        File.WriteAllLines(Path.Combine(lists, " "), new[] { "x" });

        var package = await Build(new RegistryPackageBuilder(options => options.RegistryPath = dir), async);

        // Only p1's list is expected: p2 has none, and the blank id's list is skipped even though
        // its file exists.
        var files = Assert.Single(package.HotPlugFiles!);
        Assert.Equal("p1", files.Key);
        Assert.Equal(new[] { "P1/a.dll", "P1/sub/b.json" }, files.Value);
        var first = package.Registry!.RegistryInfos!.First();
        Assert.Equal(("P1", "1.0", HotPlugStatus.Abnormal, "down", RegisterStatus.Invalid),
            (first.HotPlugName, first.Version, first.HotPlugStatus, first.HotPlugStatusMsg, first.RegisterStatus));
        // All three entries are kept, the blank one included.
        Assert.Equal(3, package.Registry.RegistryInfos!.Count());

        // With no registry file the paths are still derived from RegistryPath, while Registry
        // stays null.
        var empty = PackerTests.NewFolder();
        var bare = await Build(new RegistryPackageBuilder(options => options.RegistryPath = empty), async);
        Assert.Equal((Path.Combine(empty, PackageBuilder.REGISTRY_NAME), Path.Combine(empty, PackageBuilder.HOTPLUG_FILE_PATH)),
            (bare.RegistryFullName, bare.HotPlugFilePath));
        Assert.Null(bare.Registry);

        await Assert.ThrowsAsync<Exception>(() => Build(new RegistryPackageBuilder(options => options.RegistryPath = " "), async));
    }
}
