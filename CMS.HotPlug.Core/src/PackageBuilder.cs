/*
 * Base class for the package builders. It holds the options filled by a caller's delegate, the
 * shared file names and the JSON write settings. It derives from Package, so each builder returns
 * itself as the built result. Subclasses implement Build and BuildAsync to fill the inherited
 * Package properties. GenerateProfileAsync needs only DirectoryPath: it writes a starter profile
 * for a folder of plugin subfolders, in the layout the directory builder reads back.
 */
using CMS.HotPlug.Core.Models;
using CMS.HotPlug.Core.Models.Siot;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;

namespace CMS.HotPlug.Core
{
    /// <summary>
    /// 构建器
    /// </summary>
    public abstract class PackageBuilder : Package
    {
        #region Protected
        /// <summary>
        /// 配置文件名称
        /// </summary>
        public const string PROFILE_NAME = "hotplugsprofile.json";

        /// <summary>
        /// 注册中心配置文件名称
        /// </summary>
        public const string REGISTRY_NAME = "hotplugsregistry.json";

        /// <summary>
        /// 热插拔文件夹名称
        /// </summary>
        public const string HOTPLUG_FILE_PATH = "hotplugs";

        /// <summary>
        /// 阻止注册文件名后缀
        /// </summary>
        public const string BLOCK_SUFFIX = ".cmsblock";

        /// <summary>
        /// 无效注册文件名后缀
        /// </summary>
        public const string INVALID_SUFFIX = ".cmsinvalid";

        /// <summary>
        /// 写入 JSON 文件的配置
        /// </summary>
        public static readonly JsonSerializerOptions writtenJsonSerializerOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
            WriteIndented = true
        };
        #endregion

        #region Public
        /// <summary>
        /// Set once in the constructor from the caller's delegate. Subclasses read their paths from
        /// it.
        /// </summary>
        public PackageBuilderOptions Options { get; protected set; }
        /// <summary>
        /// 压缩包文件名称
        /// </summary>
        public static string CompressionFileName
        {
            get
            {
                // Uses local time to the minute, so names produced within the same minute are
                // equal. For example, a time of 14:05 ends the name in "1405.cmsplugs".
                var time = DateTime.Now.ToString("yyyyMMddHHmm");

                return $"CMS.HotPlugs_{time}.cmsplugs";
            }
        }

        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="settings"></param>
        public PackageBuilder(Action<PackageBuilderOptions> settings)
        {
            var options = new PackageBuilderOptions();

            // The delegate fills a fresh options object before it is stored.
            settings(options);

            Options = options;
        }

        /// <summary>
        /// 构建
        /// </summary>
        /// <returns></returns>
        public abstract Task<Package> BuildAsync();

        /// <summary>
        /// 同步构建
        /// </summary>
        /// <returns></returns>
        public abstract Package Build();

        /// <summary>
        /// 生成配置文件
        /// </summary>
        /// <returns></returns>
        public async Task<string> GenerateProfileAsync(bool withSiot = false)
        {
            // Only DirectoryPath is used, and the profile is written into that folder beside the
            // plugin subfolders.
            if (string.IsNullOrWhiteSpace(Options.DirectoryPath))
            {
                throw new Exception("未配置目录路径");
            }

            if (!Directory.Exists(Options.DirectoryPath))
            {
                throw new Exception("目录路径不存在");
            }

            var profilePath = Path.Combine(Options.DirectoryPath, PROFILE_NAME);

            // An existing profile is never overwritten, so it must be deleted before a new one is
            // generated.
            if (File.Exists(profilePath))
            {
                throw new Exception("配置文件已存在");
            }

            var hotPlugInfos = new List<HotPlugInfo>();

            var index = 0;

            // Each immediate subfolder becomes one entry named after the folder. Entry order
            // follows Directory.GetDirectories, which does not promise sorting.
            foreach (var dir in Directory.GetDirectories(Options.DirectoryPath))
            {
                var name = new DirectoryInfo(dir).Name;

                // For example, folders "Alarm" and "Report" give IDs Alarm_00001 and Report_00002.
                // Only the first entry gets a blank dependency as a template, and the rest get an
                // empty list. Names come from distinct folders, so the generated entries have
                // unique names.
                hotPlugInfos.Add(new HotPlugInfo
                {
                    HotPlugId = name + "_" + (++index).ToString().PadLeft(5, '0'),
                    HotPlugName = name,
                    Category = "待分类",
                    Description = string.Empty,
                    Version = "v1.0.0",
                    Dependencies = index == 1 ? new List<DependencyInfo>
                    {
                        new DependencyInfo
                        {
                            HotPlugId = string.Empty,
                            HotPlugName= string.Empty
                        }
                    } : Enumerable.Empty<DependencyInfo>()
                });
            }

            // With no subfolders, a single placeholder entry is written for hand editing. Its name
            // must match a real folder before the directory builder accepts it.
            if (!hotPlugInfos.Any())
            {
                hotPlugInfos.Add(new HotPlugInfo
                {
                    HotPlugId = "插件Id",
                    HotPlugName = "插件名称",
                    Category = "插件分类",
                    Description = "插件描述",
                    Version = "插件版本",
                    Dependencies = new List<DependencyInfo>
                    {
                        new DependencyInfo
                        {
                            HotPlugId = string.Empty,
                            HotPlugName= string.Empty
                        }
                    }
                });
            }

            if (withSiot)
            {
                // The first .zip in the folder, matched case-insensitively, is named as the SIOT
                // package, or a placeholder name is used if there is none. Path.GetFileName below
                // keeps only the file name.
                string zipPackageName = Directory.GetFiles(Options.DirectoryPath, "*.zip", new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive })
                    .FirstOrDefault() ?? "siot压缩包.zip";

                var profile = new SiotProfile
                {
                    HotPlugs = hotPlugInfos.ToArray(),
                    Siot = new SiotConfig
                    {
                        ZipPackages = new string[] { Path.GetFileName(zipPackageName) },
                        ZipPluginInfo = new SiotConfigZipPluginInfo
                        {
                            InfoFileName = "*_Plugin_Info.json",
                            PluginNameNode = "pluginName",
                            PluginVersionNode = "pluginVersion",
                            PluginTypeNode = "pluginType",
                        },
                        CmsRefPath = Path.Combine("plugins", "cms.plugin.variable", "protocols"),
                        SiotRefPath = Path.Combine("ref-bin","siot"),
                        SiotZipRefPath = Path.Combine("ref-bin", "siot", "plugin_zip"),
                    }
                };
                // The write options indent the JSON and leave non-ASCII text, such as the Chinese
                // placeholders, unescaped. Serializing as SiotProfile includes the Siot section.
                var bytes = JsonSerializer.SerializeToUtf8Bytes(profile, writtenJsonSerializerOptions);

                await File.WriteAllBytesAsync(profilePath, bytes);

                return profilePath;
            }
            else
            {
                var profile = new Profile
                {
                    HotPlugs = hotPlugInfos.ToArray()
                };
                // Serialized as a plain Profile, so the output has no Siot section.
                var bytes = JsonSerializer.SerializeToUtf8Bytes(profile, writtenJsonSerializerOptions);

                await File.WriteAllBytesAsync(profilePath, bytes);

                return profilePath;
            }
        }
        #endregion
    }
}
