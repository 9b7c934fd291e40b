/*
 * Loads the registry state kept under the configured registry folder: the registry JSON file, plus
 * one list file per registered plugin under the hotplugs subfolder. Missing files are not errors
 * here. The builder then returns itself with only the paths set, and Registry and HotPlugFiles
 * stay null. Build and BuildAsync do the same steps, one of them with awaited reads.
 */
using CMS.HotPlug.Core.Models;
using System.Text.Json;

namespace CMS.HotPlug.Core.Builders
{
    public class RegistryPackageBuilder : PackageBuilder
    {
        public RegistryPackageBuilder(Action<PackageBuilderOptions> settings) : base(settings)
        {
        }

        public override async Task<Package> BuildAsync()
        {
            if (string.IsNullOrWhiteSpace(Options.RegistryPath))
            {
                throw new Exception("插件注册路径未配置");
            }

            // The paths are set before the existence check, so they are filled even when the
            // registry file is absent.
            PackageType = Options.PackageType;

            RegistryPath = Options.RegistryPath;

            RegistryFullName = Path.Combine(Options.RegistryPath, REGISTRY_NAME);

            HotPlugFilePath = Path.Combine(Options.RegistryPath, HOTPLUG_FILE_PATH);

            if (!File.Exists(RegistryFullName))
            {
                return this;
            }

            var registryInfoStr = await File.ReadAllTextAsync(RegistryFullName);

            // Default options apply, so property names must match exactly. A JSON null leaves
            // Registry null and ends the build below.
            Registry = JsonSerializer.Deserialize<Registry>(registryInfoStr);

            if (Registry?.RegistryInfos is null)
            {
                return this;
            }

            var hotPlugFiles = new Dictionary<string, IEnumerable<string>>();

            foreach (var hotPlug in Registry.RegistryInfos)
            {
                // Entries without an ID are skipped, because the ID is the name of the list file.
                if (string.IsNullOrWhiteSpace(hotPlug.HotPlugId))
                {
                    continue;
                }

                // Each list file is named by the plugin ID with no extension. For example, ID
                // "Alarm_00001" reads RegistryPath/hotplugs/Alarm_00001, and each line of that
                // file becomes one entry.
                var filePath = Path.Combine(HotPlugFilePath, hotPlug.HotPlugId);

                if (!File.Exists(filePath))
                {
                    continue;
                }

                var files = await File.ReadAllLinesAsync(filePath);

                // Indexer assignment means a repeated ID replaces the earlier list instead of
                // throwing as Add would.
                hotPlugFiles[hotPlug.HotPlugId] = files;
            }

            HotPlugFiles = hotPlugFiles;

            return this;
        }

        public override Package Build()
        {
            if (string.IsNullOrWhiteSpace(Options.RegistryPath))
            {
                throw new Exception("插件注册路径未配置");
            }

            PackageType = Options.PackageType;

            RegistryPath = Options.RegistryPath;

            RegistryFullName = Path.Combine(Options.RegistryPath, REGISTRY_NAME);

            HotPlugFilePath = Path.Combine(Options.RegistryPath, HOTPLUG_FILE_PATH);

            if (!File.Exists(RegistryFullName))
            {
                return this;
            }

            var registryInfoStr = File.ReadAllText(RegistryFullName);

            Registry = JsonSerializer.Deserialize<Registry>(registryInfoStr);

            if (Registry?.RegistryInfos is null)
            {
                return this;
            }

            var hotPlugFiles = new Dictionary<string, IEnumerable<string>>();

            foreach (var hotPlug in Registry.RegistryInfos)
            {
                if (string.IsNullOrWhiteSpace(hotPlug.HotPlugId))
                {
                    continue;
                }

                var filePath = Path.Combine(HotPlugFilePath, hotPlug.HotPlugId);

                if (!File.Exists(filePath))
                {
                    continue;
                }

                var files = File.ReadAllLines(filePath);

                hotPlugFiles[hotPlug.HotPlugId] = files;
            }

            HotPlugFiles = hotPlugFiles;

            return this;
        }
    }
}
