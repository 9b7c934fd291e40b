namespace CMS.HotPlug.Core.Enum
{
    /// <summary>
    /// 包类型
    /// </summary>
    public enum PackageType
    {
        /// <summary>
        /// 升级包
        /// </summary>
        Uplift = 0
    }
}
