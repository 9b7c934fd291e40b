namespace CMS.HotPlug.Core.Enum
{
    /// <summary>
    /// 注册状态
    /// </summary>
    public enum RegisterStatus
    {
        /// <summary>
        /// 已注册
        /// </summary>
        Registered = 0,

        /// <summary>
        /// 阻止注册, 见 PackageBuilder.BLOCK_SUFFIX
        /// </summary>
        Blocked = 1,

        /// <summary>
        /// 无效注册, 见 PackageBuilder.INVALID_SUFFIX
        /// </summary>
        Invalid = 2
    }
}
