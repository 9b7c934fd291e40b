using CMS.HotPlug.Core.Enum;

namespace CMS.HotPlug.Core
{
    /// <summary>
    /// Settings read by the builders: a directory build needs DirectoryPath, a registry build needs
    /// RegistryPath.
    /// </summary>
    public class PackageBuilderOptions
    {
        /// <summary>
        /// 包类型
        /// </summary>
        public PackageType PackageType { get; set; }

        /// <summary>
        /// 压缩包路径
        /// </summary>
        public string? ZipPackagePath { get; set; }

        /// <summary>
        /// 文件夹路径
        /// </summary>
        public string? DirectoryPath { get; set; }

        /// <summary>
        /// 插件注册路径
        /// </summary>
        public string? RegistryPath { get; set; }
    }

}
