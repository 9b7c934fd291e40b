using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CMS.HotPlug.Core.Models
{
    /// <summary>
    /// 热插拔信息
    /// </summary>
    public class HotPlugInfo
    {
        /// <summary>
        /// 热插拔 Id
        /// </summary>
        public string HotPlugId { get; set; }

        /// <summary>
        /// 热插拔名称
        /// </summary>
        public string HotPlugName { get; set; }

        /// <summary>
        /// 分类目录
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// 版本
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 热插拔依赖
        /// </summary>
        public IEnumerable<DependencyInfo>? Dependencies { get; set; }
    }
}
