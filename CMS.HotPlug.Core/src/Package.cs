using CMS.HotPlug.Core.Models;
using CMS.HotPlug.Core.Enum;

namespace CMS.HotPlug.Core
{
    /// <summary>
    /// Result of a build. Setters are protected, so only a builder subclass fills these; a
    /// directory build sets the profile and folder infos, a registry build sets the registry fields
    /// and file lists. Members a build does not touch stay null.
    /// </summary>
    public class Package
    {
        /// <summary>
        /// 包类型
        /// </summary>
        public PackageType PackageType { get; protected set; }

        /// <summary>
        /// zip 压缩包路径
        /// </summary>
        public string? PackagePath { get; protected set; }

        /// <summary>
        /// 文件夹路径
        /// </summary>
        public string? DirectoryPath { get; protected set; }

        /// <summary>
        /// 插件注册文件夹路径
        /// </summary>
        public string? RegistryPath { get; protected set; }

        /// <summary>
        /// 配置文件
        /// </summary>
        public Profile? Profile { get; protected set; }

        /// <summary>
        /// 文件夹信息列表
        /// </summary>
        public IEnumerable<DirectoryHotPlugInfo>? DirectoryHotPlugInfos { get; protected set; }

        /// <summary>
        /// 压缩包内文件夹信息列表
        /// </summary>
        public IEnumerable<ZipPackageHotPlugInfo>? ZipPackageHotPlugInfos { get; protected set; }

        /// <summary>
        /// 注册中心
        /// </summary>
        public Registry? Registry { get; protected set; }

        /// <summary>
        /// 注册中心完整路径
        /// </summary>
        public string? RegistryFullName { get; protected set; }

        /// <summary>
        /// 热插拔文件夹
        /// </summary>
        public string? HotPlugFilePath { get; protected set; }

        /// <summary>
        /// 热插拔文件
        /// </summary>
        public IDictionary<string, IEnumerable<string>>? HotPlugFiles { get; protected set; }

        /// <summary>
        /// Protected so a package can only come into being through a builder, which returns itself
        /// as the package.
        /// </summary>
        protected Package()
        {
        }
    }
}
