/*
 * Pairs a plugin entry from the profile with the folder holding its files, building the pair by
 * copying the entry's properties.
 */
namespace CMS.HotPlug.Core.Models
{
    /// <summary>
    /// 文件夹热插拔信息
    /// </summary>
    public class DirectoryHotPlugInfo : HotPlugInfo
    {
        /// <summary>
        /// 目录路径
        /// </summary>
        public string DirectoryPath { get; set; }

        public DirectoryHotPlugInfo(HotPlugInfo hotPlugInfo, string directoryPath) 
        {
            // Every public property of the source's runtime type whose name and type match a
            // writable property here is copied. Fields added to HotPlugInfo are therefore carried
            // over without changing this constructor.
            var pros = hotPlugInfo.GetType().GetProperties();

            foreach (var item in pros)
            {
                var value = item.GetValue(hotPlugInfo);

                var targetPro = GetType().GetProperty(item.Name, item.PropertyType);

                if (targetPro is not null && targetPro.CanWrite)
                {
                    targetPro.SetValue(this, value);
                }
            }

            this.DirectoryPath = directoryPath;
        }
      
    }
}
