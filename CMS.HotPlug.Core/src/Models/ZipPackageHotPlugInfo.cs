/*
 * A plugin entry from the profile paired with its full path inside a compressed package, built by
 * copying the entry's properties.
 */
namespace CMS.HotPlug.Core.Models
{
    /// <summary>
    /// 压缩包热插拔信息
    /// </summary>
    public class ZipPackageHotPlugInfo : HotPlugInfo
    {
        /// <summary>
        /// 该热插拔所在压缩包的内的完整路径
        /// </summary>
        public string CompressionPath { get; set; }

        public ZipPackageHotPlugInfo(HotPlugInfo hotPlugInfo, string compressionPath) 
        {
            // Every public property of the source's runtime type whose name and type match a
            // writable property here is copied, so new HotPlugInfo fields carry over
            // automatically.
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

            this.CompressionPath = compressionPath;
        }

    }



}
