namespace CMS.HotPlug.Core.Models
{
    /// <summary>
    /// 依赖
    /// </summary>
    public class DependencyInfo
    {
        /// <summary>
        /// 热插拔 Id
        /// </summary>
        public string HotPlugId { get; set; }

        /// <summary>
        /// 热插拔名称
        /// </summary>
        public string HotPlugName { get; set; }
    }
}
