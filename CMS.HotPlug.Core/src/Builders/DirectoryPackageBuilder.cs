/*
 * Turns a configured folder into a Package by reading the profile JSON at the folder root,
 * checking each plugin entry and pairing it with a subfolder named after that plugin. Build and
 * BuildAsync run the same checks in the same order, and differ only in how the profile is read.
 * Every failure throws a plain Exception. The inherited Package properties are assigned only after
 * all checks pass, so a failed call leaves them as they were. The builder returns itself as the
 * built Package.
 */
using CMS.HotPlug.Core.Models;
using System.Text.Json;

namespace CMS.HotPlug.Core.Builders
{
    /// <summary>
    /// 文件夹包构建器
    /// </summary>
    public class DirectoryPackageBuilder : PackageBuilder
    {
        public DirectoryPackageBuilder(Action<PackageBuilderOptions> settings) : base(settings)
        {
        }

        public override Package Build()
        {
            // The directory path comes from the options delegate given to the constructor, and
            // every later path is combined from it.
            if (string.IsNullOrWhiteSpace(Options.DirectoryPath))
            {
                throw new Exception("未配置目录路径");
            }

            var profilePath = Path.Combine(Options.DirectoryPath, PROFILE_NAME);

            if (!File.Exists(profilePath))
            {
                throw new Exception($"配置文件不存在: {profilePath}");
            }

            // 反序列化配置文件
            var profileStr = File.ReadAllText(profilePath);

            // Default serializer options are used, so profile property names must match the C#
            // names exactly, case included, e.g. "HotPlugId". Malformed JSON throws JsonException
            // instead of the messages below.
            var profile = JsonSerializer.Deserialize<Profile>(profileStr);

            // A profile whose JSON is the literal null deserializes to null here.
            if (profile is null)
            {
                throw new Exception("配置文件内容无效");
            }

            // A missing or empty HotPlugs array is rejected, so a built package always holds at
            // least one plugin.
            if (profile.HotPlugs is null || !profile.HotPlugs.Any())
            {
                throw new Exception("配置文件未配置任何插件");
            }

            // 校验每一个热插拔
            var directoryInfos = new List<DirectoryHotPlugInfo>();

            // Entries are checked in file order and the first bad one stops the build. The ID is
            // checked first so that later messages can cite it.
            foreach (var item in profile.HotPlugs)
            {
                if (string.IsNullOrWhiteSpace(item.HotPlugId))
                {
                    throw new Exception("插件ID不能为空");
                }

                if (string.IsNullOrWhiteSpace(item.HotPlugName))
                {
                    throw new Exception($"Id:{item.HotPlugId}, 插件名称不能为空");
                }

                if (string.IsNullOrWhiteSpace(item.Category))
                {
                    throw new Exception($"Id:{item.HotPlugId}, 分类不能为空");
                }

                if (string.IsNullOrWhiteSpace(item.Version))
                {
                    throw new Exception($"Id:{item.HotPlugId}, 版本不能为空");
                }

                // The folder is found by plugin name, not by ID. For example, an entry named
                // "Alarm" needs the folder DirectoryPath/Alarm.
                var dir = Path.Combine(Options.DirectoryPath, item.HotPlugName);

                if (!Directory.Exists(dir))
                {
                    throw new Exception($"Id:{item.HotPlugId}, 插件目录不存在");
                }

                // DirectoryHotPlugInfo copies the entry's properties by reflection and adds the
                // folder path.
                directoryInfos.Add(new DirectoryHotPlugInfo(item, dir));
            }

            // Duplicates are looked for only after every entry has passed the per-entry checks, so
            // a missing folder is reported before a repeated ID. Grouping uses ordinal,
            // case-sensitive string equality, so "A" and "a" are different IDs. For example, IDs
            // x, y, x give the message suffix "x".
            var repeatHotPlugIds = profile.HotPlugs
                .GroupBy(o => o.HotPlugId)
                .Where(g => g.Count() > 1)
                .Select(g => g.Key);

            if (repeatHotPlugIds.Any())
            {
                throw new Exception("插件ID不能重复:" + string.Join(',', repeatHotPlugIds));
            }

            // Names must also be unique because each name maps to exactly one folder.
            var repeatHotPlugNames = profile.HotPlugs
                .GroupBy(o => o.HotPlugName)
                .Where(g => g.Count() > 1)
                .Select(g => g.Key);

            if (repeatHotPlugNames.Any())
            {
                throw new Exception("插件名称不能重复:" + string.Join(',', repeatHotPlugNames));
            }

            // These are assigned last, so package state changes only when the whole build
            // succeeds.
            PackageType = Options.PackageType;

            DirectoryPath = Options.DirectoryPath;

            Profile = profile;

            DirectoryHotPlugInfos = directoryInfos;

            return this;
        }

        /// <summary>
        /// Runs the same steps as Build, with only the profile read awaited.
        /// </summary>
        public override async Task<Package> BuildAsync()
        {
            if (string.IsNullOrWhiteSpace(Options.DirectoryPath))
            {
                throw new Exception("未配置目录路径");
            }

            var profilePath = Path.Combine(Options.DirectoryPath, PROFILE_NAME);

            if (!File.Exists(profilePath))
            {
                throw new Exception($"配置文件不存在: {profilePath}");
            }

            // 反序列化配置文件
            var profileStr = await File.ReadAllTextAsync(profilePath);

            var profile = JsonSerializer.Deserialize<Profile>(profileStr);

            if (profile is null)
            {
                throw new Exception("配置文件内容无效");
            }

            if (profile.HotPlugs is null || !profile.HotPlugs.Any())
            {
                throw new Exception("配置文件未配置任何插件");
            }

            // 校验每一个热插拔
            var directoryInfos = new List<DirectoryHotPlugInfo>();

            foreach (var item in profile.HotPlugs)
            {
                if (string.IsNullOrWhiteSpace(item.HotPlugId))
                {
                    throw new Exception("插件ID不能为空");
                }

                if (string.IsNullOrWhiteSpace(item.HotPlugName))
                {
                    throw new Exception($"Id:{item.HotPlugId}, 插件名称不能为空");
                }

                if (string.IsNullOrWhiteSpace(item.Category))
                {
                    throw new Exception($"Id:{item.HotPlugId}, 分类不能为空");
                }

                if (string.IsNullOrWhiteSpace(item.Version))
                {
                    throw new Exception($"Id:{item.HotPlugId}, 版本不能为空");
                }

                var dir = Path.Combine(Options.DirectoryPath, item.HotPlugName);

                if (!Directory.Exists(dir))
                {
                    throw new Exception($"Id:{item.HotPlugId}, 插件目录不存在");
                }

                directoryInfos.Add(new DirectoryHotPlugInfo(item, dir));
            }

            var repeatHotPlugIds = profile.HotPlugs
                .GroupBy(o => o.HotPlugId)
                .Where(g => g.Count() > 1)
                .Select(g => g.Key);

            if (repeatHotPlugIds.Any())
            {
                throw new Exception("插件ID不能重复:" + string.Join(',', repeatHotPlugIds));
            }

            var repeatHotPlugNames = profile.HotPlugs
                .GroupBy(o => o.HotPlugName)
                .Where(g => g.Count() > 1)
                .Select(g => g.Key);

            if (repeatHotPlugNames.Any())
            {
                throw new Exception("插件名称不能重复:" + string.Join(',', repeatHotPlugNames));
            }

            PackageType = Options.PackageType;

            DirectoryPath = Options.DirectoryPath;

            Profile = profile;

            DirectoryHotPlugInfos = directoryInfos;

            return this;
        }
    }
}
