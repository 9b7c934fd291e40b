/*
 * Root object of the registry JSON file, holding the registered plugin entries.
 */
namespace CMS.HotPlug.Core.Models
{
    public class Registry
    {
        /// <summary>
        /// 热插拔信息
        /// </summary>
        public IEnumerable<RegistryHotPlugInfo>? RegistryInfos { get; set; }
    }
}
