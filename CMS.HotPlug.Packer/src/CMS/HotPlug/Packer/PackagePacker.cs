/*
 * Writes one zip in the package directory holding every file under each hot-plug folder, then adds
 * a profile entry that lists only the hot-plugs that supplied at least one file. Hot-plug entries
 * with a blank folder, name or ID are skipped. If no profile hot-plug matches a supplying ID,
 * PackAsync throws instead of writing the profile.
 */
using System.IO.Compression;
using System.Text.Json;

namespace CMS.HotPlug.Packer;

/// <summary>
/// 打包器
/// </summary>
internal class PackagePacker
{
    private readonly Core.Package _package;

    /// <summary>
    /// 构造打包类
    /// </summary>
    /// <param name="package">打包信息</param>
    public PackagePacker(Core.Package package)
    {
        _package = package;
    }

    /// <summary>
    /// 执行打包操作，在打包信息目录路径(DirectoryPath)下生成压缩包文件
    /// </summary>
    /// <returns>打包包路径</returns>
    public async Task<string> PackAsync()
    {
        string? packageFullName = null;
        if (
            string.IsNullOrWhiteSpace(_package.DirectoryPath)
            || _package.DirectoryHotPlugInfos == null
            || !_package.DirectoryHotPlugInfos.Any()
        )
        {
            // With no directory or no hot-plug folders, nothing is created and the result is null.
            return packageFullName;
        }
        var effectiveHotPlugId = new HashSet<string>();
        packageFullName = Path.Combine(_package.DirectoryPath, Core.PackageBuilder.CompressionFileName);
        using (var fs = new FileStream(packageFullName, FileMode.Create, FileAccess.ReadWrite))
        {
            // Update mode needs a readable, writable, seekable stream, hence ReadWrite on the file
            // stream. The archive is disposed before the file stream at the end of the outer
            // block, and in Update mode that is when the zip contents are written out.
            using var archive = new ZipArchive(fs, ZipArchiveMode.Update);
            foreach (var hotPlugInfo in _package.DirectoryHotPlugInfos)
            {
                if (string.IsNullOrWhiteSpace(hotPlugInfo.DirectoryPath)
                    || string.IsNullOrWhiteSpace(hotPlugInfo.HotPlugName)
                    || string.IsNullOrWhiteSpace(hotPlugInfo.HotPlugId))
                {
                    continue;
                }
                var hotPlugFiles = Directory.GetFiles(hotPlugInfo.DirectoryPath, "*", SearchOption.AllDirectories);
                foreach (var hotPlugFile in hotPlugFiles)
                {
                    // Paths are taken relative to the package directory, so each entry keeps the
                    // hot-plug's folder name. For example, with package directory C:\work, the
                    // file C:\work\PluginA\lib\a.dll becomes the entry PluginA\lib\a.dll.
                    var relativePath = Path.GetRelativePath(_package.DirectoryPath, hotPlugFile);
                    archive.CreateEntryFromFile(hotPlugFile, relativePath);
                    // The ID is recorded once per file, so a hot-plug folder with no files never
                    // counts as effective.
                    effectiveHotPlugId.Add(hotPlugInfo.HotPlugId);
                }
            }
            // Blank IDs never enter the set, so a profile hot-plug with a null ID maps to the
            // empty string and is always left out.
            var plugins = _package.Profile?.HotPlugs?.Where(o => effectiveHotPlugId.Contains(o.HotPlugId ?? string.Empty)).ToArray();
            if (plugins == null || !plugins.Any())
            {
                throw new Exception("有效插件数为0, 请检查是否存在待打包插件, 插件内需包含资源文件");
            }
            var profileJsonEntry = archive.CreateEntry(Core.PackageBuilder.PROFILE_NAME);
            using (var writer = new StreamWriter(profileJsonEntry.Open()))
            {
                var profile = new Core.Models.Profile()
                {
                    HotPlugs = plugins,
                };
                var profileContent = JsonSerializer.Serialize(profile, Core.PackageBuilder.writtenJsonSerializerOptions);
                await writer.WriteAsync(profileContent);
            }
        }
        return packageFullName;
    }
}
