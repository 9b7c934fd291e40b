/*
 * Turns each siot zip listed in the profile into a hot-plug folder in the working directory and
 * registers it in the profile, recording what it changed so DeNormalizeAsync can undo it. For each
 * zip it finds an info file by glob and reads name, version and type from JSON nodes named in the
 * profile. It then extracts the "<name>.json" protocol file into one subfolder and every file into
 * another, and copies the zip itself into a third. The merged profile is written back, and the
 * returned record is meant to be passed to DeNormalizeAsync once building is done.
 */
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using CMS.HotPlug.Core;
using CMS.HotPlug.Core.Models;
using CMS.HotPlug.Core.Models.Siot;

namespace CMS.HotPlug.Packer.Siot;

/// <summary>
/// Options are filled once at construction, and NormalizeAsync reads only DirectoryPath from them.
/// </summary>
public class SiotNormalizer
{
    public PackageBuilderOptions Options { get; protected set; }

    /// <summary>
    /// The callback runs once, synchronously, on a new options object before it is stored.
    /// </summary>
    public SiotNormalizer(Action<PackageBuilderOptions> settings)
    {
        PackageBuilderOptions options = new PackageBuilderOptions();
        settings(options);
        Options = options;
    }

    /// <summary>
    /// 规范化打包工作目录
    /// </summary>
    public async Task<NormalizerInfo?> NormalizeAsync()
    {
        if (string.IsNullOrWhiteSpace(Options.DirectoryPath))
        {
            throw new Exception("未配置目录路径");
        }
        var profileFullName = Path.Combine(Options.DirectoryPath, PackageBuilder.PROFILE_NAME);
        if (!File.Exists(profileFullName))
        {
            throw new Exception("配置文件不存在: " + profileFullName);
        }
        var contentOfProfile = await File.ReadAllTextAsync(profileFullName);
        var siotProfile = JsonSerializer.Deserialize<SiotProfile>(contentOfProfile);
        if (siotProfile == null)
        {
            throw new Exception("配置文件内容无效");
        }
        if (siotProfile.Siot?.ZipPackages == null || !siotProfile.Siot.ZipPackages.Any())
        {
            // A null result means nothing was changed and there is nothing to undo.
            return null;
        }
        var createdPaths = new HashSet<string>();
        // The profile is parsed a second time to get an independent copy of the original.
        // siotProfile itself gets its hot-plug list replaced further down, and this copy is what
        // DeNormalizeAsync writes back.
        var prevSiotProfile = JsonSerializer.Deserialize<SiotProfile>(contentOfProfile);
        var nodeOfSiotInfo = "Siot:ZipPluginInfo";
        if (siotProfile.Siot.ZipPluginInfo == null)
        {
            throw new Exception("配置文件" + nodeOfSiotInfo + "未配置");
        }
        var nodeName = nameof(siotProfile.Siot.ZipPluginInfo.InfoFileName);
        if (string.IsNullOrWhiteSpace(siotProfile.Siot.ZipPluginInfo.InfoFileName))
        {
            throw new Exception($"配置文件{nodeOfSiotInfo}:{nodeName}无效");
        }
        nodeName = nameof(siotProfile.Siot.ZipPluginInfo.PluginNameNode);
        if (string.IsNullOrWhiteSpace(siotProfile.Siot.ZipPluginInfo.PluginNameNode))
        {
            throw new Exception($"配置文件{nodeOfSiotInfo}:{nodeName}无效");
        }
        nodeName = nameof(siotProfile.Siot.ZipPluginInfo.PluginVersionNode);
        if (string.IsNullOrWhiteSpace(siotProfile.Siot.ZipPluginInfo.PluginVersionNode))
        {
            throw new Exception($"配置文件{nodeOfSiotInfo}:{nodeName}无效");
        }
        nodeName = nameof(siotProfile.Siot.ZipPluginInfo.PluginTypeNode);
        if (string.IsNullOrWhiteSpace(siotProfile.Siot.ZipPluginInfo.PluginTypeNode))
        {
            throw new Exception($"配置文件{nodeOfSiotInfo}:{nodeName}无效");
        }
        // The glob is matched case-insensitively against each entry's file name only, not its
        // folder path. For example, the pattern "*.info" would match the entry "docs/plugin.info"
        // through its name "plugin.info".
        var infoFileMatcher = new Microsoft.Extensions.FileSystemGlobbing.Matcher(StringComparison.OrdinalIgnoreCase);
        infoFileMatcher.AddInclude(siotProfile.Siot.ZipPluginInfo.InfoFileName);
        var siotHotPlugInfos = new List<HotPlugInfo>();
        // Uses the full path with no trailing separator, so it compares equal to the
        // Path.GetDirectoryName result in the name check below.
        var workDirPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(Options.DirectoryPath));
        foreach (var item in siotProfile.Siot.ZipPackages)
        {
            // Relative zip paths resolve against the process's current directory, not against
            // DirectoryPath.
            if (!File.Exists(item))
            {
                throw new Exception("siot包不存在: " + item);
            }
            string siotHotPlugId = null;
            string siotHotPlugVersion = null;
            string siotHotPlugCategory = null;
            // Entry names are decoded as GBK, which is why Main registers the code-pages encoding
            // provider first.
            using (var archive = ZipFile.Open(item, ZipArchiveMode.Read, Encoding.GetEncoding("GBK")))
            {
                // Directory entries have an empty Name and are excluded. When several files match,
                // the first in archive order wins.
                var infoFileEntry = archive.Entries.Where(o => !string.IsNullOrWhiteSpace(o.Name)).FirstOrDefault(o => infoFileMatcher.Match(o.Name).HasMatches);
                if (infoFileEntry == null)
                {
                    throw new Exception($"配置文件{nodeOfSiotInfo}:InfoFileName节点通配文件[{siotProfile.Siot.ZipPluginInfo.InfoFileName}]不存在");
                }
                using (var stream = infoFileEntry.Open())
                {
                    using (JsonDocument jsonDocument = await JsonDocument.ParseAsync(stream))
                    {
                        var root = jsonDocument.RootElement;
                        if (!root.TryGetProperty(siotProfile.Siot.ZipPluginInfo.PluginNameNode, out var valueOfName))
                        {
                            throw new Exception($"siot包配置文件[{infoFileEntry.Name}]节点'{siotProfile.Siot.ZipPluginInfo.PluginNameNode}'不存在");
                        }
                        if (!root.TryGetProperty(siotProfile.Siot.ZipPluginInfo.PluginVersionNode, out var valueOfVersion))
                        {
                            throw new Exception($"siot包配置文件[{infoFileEntry.Name}]节点'{siotProfile.Siot.ZipPluginInfo.PluginVersionNode}'不存在");
                        }
                        if (!root.TryGetProperty(siotProfile.Siot.ZipPluginInfo.PluginTypeNode, out var valueOfCategory))
                        {
                            throw new Exception($"siot包配置文件[{infoFileEntry.Name}]节点'{siotProfile.Siot.ZipPluginInfo.PluginTypeNode}'不存在");
                        }
                        // GetString returns null for a JSON null and throws for non-string values.
                        // Slashes in the name become spaces so the name can serve both as a single
                        // folder name and as the hot-plug ID.
                        siotHotPlugId = valueOfName.GetString()?.Replace('/', ' ');
                        siotHotPlugVersion = valueOfVersion.GetString();
                        siotHotPlugCategory = valueOfCategory.GetString();
                    }
                }
                if (string.IsNullOrWhiteSpace(siotHotPlugId))
                {
                    throw new Exception($"siot包配置文件[{infoFileEntry.Name}]节点'{siotProfile.Siot.ZipPluginInfo.PluginNameNode}'值为空");
                }
                if (string.IsNullOrWhiteSpace(siotHotPlugVersion))
                {
                    throw new Exception($"siot包配置文件[{infoFileEntry.Name}]节点'{siotProfile.Siot.ZipPluginInfo.PluginVersionNode}'值为空");
                }
                if (string.IsNullOrWhiteSpace(siotHotPlugCategory))
                {
                    throw new Exception($"siot包配置文件[{infoFileEntry.Name}]节点'{siotProfile.Siot.ZipPluginInfo.PluginTypeNode}'值为空");
                }
                // The name must resolve to a direct child of the working directory. With
                // workDirPath C:\work, "PluginA" gives parent C:\work and passes, while ".."
                // (parent C:\) or, on Windows, "a\b" (parent C:\work\a) is rejected.
                if (Path.GetDirectoryName(Path.GetFullPath(Path.Combine(workDirPath, siotHotPlugId))) != workDirPath)
                {
                    throw new Exception($"siot包配置文件[{infoFileEntry.Name}]节点'{siotProfile.Siot.ZipPluginInfo.PluginNameNode}'值无效");
                }
                var protocolFileName = siotHotPlugId + ".json";
                // GetEntry matches the full entry name exactly, so the protocol file must sit at
                // the archive root.
                var protocolEntry = archive.GetEntry(protocolFileName);
                if (protocolEntry == null)
                {
                    throw new Exception("siot包协议描述文件[" + protocolFileName + "]不存在");
                }
                // Any existing folder of that name is replaced. The folder is recorded so rollback
                // deletes it, even if it existed before normalization.
                if (Directory.Exists(Path.Combine(Options.DirectoryPath, siotHotPlugId)))
                {
                    Directory.Delete(Path.Combine(Options.DirectoryPath, siotHotPlugId), true);
                }
                createdPaths.Add(Path.Combine(Options.DirectoryPath, siotHotPlugId));
                // A null CmsRefPath puts the protocol file directly in the plugin folder. With
                // CmsRefPath "cms" and ID "PluginA", it lands at PluginA\cms\PluginA.json,
                // overwriting any file already there.
                var cmsDirPath = Path.Combine(Options.DirectoryPath, siotHotPlugId, siotProfile.Siot.CmsRefPath ?? string.Empty);
                var cmsFullName = Path.Combine(cmsDirPath, protocolFileName);
                if (!Directory.Exists(cmsDirPath))
                {
                    Directory.CreateDirectory(cmsDirPath);
                }
                protocolEntry.ExtractToFile(cmsFullName, true);
                var siotPluginDirPath = Path.Combine(Options.DirectoryPath, siotHotPlugId, siotProfile.Siot.SiotRefPath ?? string.Empty);
                if (!Directory.Exists(siotPluginDirPath))
                {
                    Directory.CreateDirectory(siotPluginDirPath);
                }
                // The trailing separator makes the prefix check reject sibling folders that only
                // share the start of the name, such as PluginA2 against PluginA.
                var siotPluginDirPrefix = Path.TrimEndingDirectorySeparator(Path.GetFullPath(siotPluginDirPath)) + Path.DirectorySeparatorChar;
                foreach (var entry in archive.Entries.Where(o => !string.IsNullOrWhiteSpace(o.Name)))
                {
                    // Every file entry, including the info and protocol files, is extracted again
                    // here under its full archive path.
                    var entryFilePath = Path.GetFullPath(Path.Combine(siotPluginDirPath, entry.FullName));
                    // Any entry whose path would resolve outside the siot plugin folder, such as
                    // "../x.dll", stops the whole normalization.
                    if (!entryFilePath.StartsWith(siotPluginDirPrefix, StringComparison.Ordinal))
                    {
                        throw new Exception("siot包文件[" + entry.FullName + "]路径无效");
                    }
                    var entryDirName = Path.GetDirectoryName(entryFilePath);
                    if (!string.IsNullOrWhiteSpace(entryDirName) && !Directory.Exists(entryDirName))
                    {
                        Directory.CreateDirectory(entryDirName);
                    }
                    entry.ExtractToFile(entryFilePath, true);
                }
            }
            // The original zip is copied unchanged into its own subfolder, which is the plugin
            // folder itself when SiotZipRefPath is null. File.Copy without overwrite throws if a
            // file of that name is already there.
            var siotZipPath = Path.Combine(Options.DirectoryPath, siotHotPlugId, siotProfile.Siot.SiotZipRefPath ?? string.Empty);
            var siotZipFullName = Path.Combine(siotZipPath, Path.GetFileName(item));
            if (!Directory.Exists(siotZipPath))
            {
                Directory.CreateDirectory(siotZipPath);
            }
            File.Copy(item, siotZipFullName);
            // The name doubles as ID and display name, and the hot-plug gets an empty description
            // and no dependencies.
            siotHotPlugInfos.Add(new HotPlugInfo()
            {
                HotPlugId = siotHotPlugId,
                HotPlugName = siotHotPlugId,
                Version = siotHotPlugVersion,
                Category = siotHotPlugCategory,
                Description = string.Empty,
                Dependencies = Enumerable.Empty<DependencyInfo>()
            });
        }
        if (siotHotPlugInfos.Any())
        {
            // Existing profile hot-plugs with a matching ID are replaced, and new ones are
            // appended after the kept ones. For example, [A, B] merged with siot B' and C gives
            // [A, B', C].
            var plugins = siotProfile.HotPlugs?.ToList() ?? new List<HotPlugInfo>();
            foreach (var siotHotPlugInfo in siotHotPlugInfos)
            {
                var prevHotPlugInfo = plugins.FirstOrDefault(o => o.HotPlugId == siotHotPlugInfo.HotPlugId);
                if (prevHotPlugInfo != null)
                {
                    plugins.Remove(prevHotPlugInfo);
                }
                plugins.Add(siotHotPlugInfo);
            }
            siotProfile.HotPlugs = plugins.ToArray();
            // The profile is written back as a SiotProfile, so its siot section stays in the file
            // alongside the updated hot-plug list.
            var newProfileContent = JsonSerializer.SerializeToUtf8Bytes(siotProfile, PackageBuilder.writtenJsonSerializerOptions);
            await File.WriteAllBytesAsync(profileFullName, newProfileContent);
            return new NormalizerInfo(createdPaths, prevSiotProfile, profileFullName);
        }
        return null;
    }

    /// <summary>
    /// 回滚规范化结果，删除siot包规范化产生的文件和目录，还原profile文件
    /// </summary>
    /// <param name="normalizerInfo">规范化信息</param>
    /// <returns>异步任务</returns>
    public static async Task DeNormalizeAsync(NormalizerInfo? normalizerInfo)
    {
        // NormalizeAsync returns null when no siot zip was listed, so there is nothing to undo.
        if (normalizerInfo == null) return;
        foreach (var item in normalizerInfo.CreatedPaths)
        {
            if (Directory.Exists(item))
            {
                // Deletion is recursive, so anything placed in these folders after normalization
                // is removed too.
                Directory.Delete(item, true);
            }
        }
        if (normalizerInfo.PrevSiotProfile != null && !string.IsNullOrWhiteSpace(normalizerInfo.profileFullName) && File.Exists(normalizerInfo.profileFullName))
        {
            // The original is re-serialized from the parsed copy, so the restored file takes its
            // layout from the writing options rather than from the original text. The restore is
            // skipped if the profile file has since disappeared.
            var prevContent = JsonSerializer.SerializeToUtf8Bytes(normalizerInfo.PrevSiotProfile, PackageBuilder.writtenJsonSerializerOptions);
            await File.WriteAllBytesAsync(normalizerInfo.profileFullName, prevContent);
        }
    }

    /// <summary>
    /// 规范化信息类
    /// </summary>
    /// <param name="CreatedPaths">创建的路径集合</param>
    /// <param name="PrevSiotProfile">原配置文件数据</param>
    /// <param name="profileFullName">配置文件全名</param>
    public record NormalizerInfo(HashSet<string> CreatedPaths, SiotProfile? PrevSiotProfile, string profileFullName);
}
