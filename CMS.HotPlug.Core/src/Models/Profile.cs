namespace CMS.HotPlug.Core.Models
{
    /// <summary>
    /// 配置
    /// </summary>
    public class Profile
    {
        /// <summary>
        /// 插件信息
        /// </summary>
        public HotPlugInfo[] HotPlugs { get; set; }
    }
}
