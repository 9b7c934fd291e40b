namespace CMS.HotPlug.Core.Models.Siot
{
    /// <summary>
    /// Names of the JSON fields read from each plugin's info file inside a zip. InfoFileName may
    /// contain wildcards.
    /// </summary>
    public class SiotConfigZipPluginInfo
    {
        /// <summary>
        /// 信息文件名，支持通配符
        /// </summary>
        public string InfoFileName { get; set; }
                
        /// <summary>
        /// 插件名称 Node
        /// </summary>
        public string PluginNameNode { get; set; }

        /// <summary>
        /// 插件版本 Node
        /// </summary>
        public string PluginVersionNode { get; set; }

        /// <summary>
        /// 插件类型 Node
        /// </summary>
        public string PluginTypeNode { get; set; }
    }
}
