/*
 * A plugin entry as recorded in the registry, adding plugin status, status message, registration
 * status and last registration time to the profile fields.
 */
using CMS.HotPlug.Core.Enum;
using System.Text.Json.Serialization;

namespace CMS.HotPlug.Core.Models
{
    /// <summary>
    /// 注册热插拔信息
    /// </summary>
    public class RegistryHotPlugInfo : HotPlugInfo
    {
        /// <summary>
        /// 热插拔状态
        /// </summary>
        public HotPlugStatus? HotPlugStatus { get; set; }

        /// <summary>
        /// 热插拔状态描述
        /// </summary>
        public string? HotPlugStatusMsg { get; set; }

        /// <summary>
        /// 注册状态
        /// </summary>
        public RegisterStatus? RegisterStatus { get; set; }

        /// <summary>
        /// 上次注册时间
        /// </summary>
        public DateTime? LastRegisterDateTime { get; set; }

        /// <summary>
        /// The parameterless constructor lets JsonSerializer create instances when the registry
        /// file is read.
        /// </summary>
        public RegistryHotPlugInfo()
        {

        }

        public RegistryHotPlugInfo(HotPlugInfo hotPlugInfo, HotPlugStatus? hotPlugStatus, RegisterStatus? registerStatus, string? hotPlugStatusMsg, DateTime? lastRegisterDateTime)
        {
            // Copies the public properties that match by name and type. If the source is itself a
            // RegistryHotPlugInfo, its status fields are copied too, then overwritten below.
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

            // These are set after the copy so that the explicit arguments win over copied values.
            this.HotPlugStatus = hotPlugStatus;

            this.RegisterStatus = registerStatus;

            this.HotPlugStatusMsg = hotPlugStatusMsg;

            this.LastRegisterDateTime = lastRegisterDateTime;
        }
    }

}
