namespace CMS.HotPlug.Core.Enum
{
    /// <summary>
    /// 热插拔状态, 异常时由 HotPlugStatusMsg 描述
    /// </summary>
    public enum HotPlugStatus
    {
        /// <summary>
        /// 正常
        /// </summary>
        Normal = 0,

        /// <summary>
        /// 异常
        /// </summary>
        Abnormal = 1
    }
}
