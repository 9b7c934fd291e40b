namespace CMS.HotPlug.Core.Models.Siot
{
    /// <summary>
    /// Settings for bundled device plugins. Paths are relative and built with Path.Combine, so the
    /// separators follow the platform that wrote the profile.
    /// </summary>
    public class SiotConfig
    {
        /// <summary>
        /// siot 压缩包
        /// </summary>
        public IEnumerable<string>? ZipPackages { get; set; }

        /// <summary>
        /// siot 压缩包中插件信息
        /// </summary>
        public SiotConfigZipPluginInfo ZipPluginInfo { get; set; }

        /// <summary>
        /// cms 插件引用路径
        /// </summary>
        public string? CmsRefPath { get; set; }

        /// <summary>
        /// siot 插件引用路径
        /// </summary>
        public string? SiotRefPath { get; set; }

        /// <summary>
        /// siot 压缩包插件引用路径
        /// </summary>
        public string? SiotZipRefPath { get; set; }
    }
}
