using System.Collections.Generic;

namespace NotifyCommon
{
    /// <summary>
    /// 安装配置
    /// </summary>
    public class ServiceInstallConfig
    {
        /// <summary>
        /// 渠道名称
        /// </summary>
        public string SourceName { get; set; } = string.Empty;

        /// <summary>
        /// 源包名
        /// <remarks>渠道包名等于来源包名</remarks>
        /// </summary>
        public string SourcePackage { get; set; } = string.Empty;

        /// <summary>
        /// 源平台名
        /// </summary>
        public string SourcePlatform { get; set; } = string.Empty;

        /// <summary>
        /// 搜索引擎投放计划id
        /// </summary>
        public string Sem_PlanId { get; set; } = string.Empty;

        /// <summary>
        /// 搜索引擎投放创意编码
        /// </summary>
        public string Sem_CreativeId { get; set; } = string.Empty;

        /// <summary>
        /// 搜索引擎投放关键词ID
        /// </summary>
        public string Sem_Kid { get; set; } = string.Empty;

        /// <summary>
        /// 搜索引擎投放分组ID
        /// </summary>
        public string Sem_GroupId { get; set; } = string.Empty;

        /// <summary>
        /// 搜索引擎点击ID
        /// </summary>
        public string Sem_ClickId { get; set; } = string.Empty;

        /// <summary>
        /// 参数
        /// </summary>
        public Dictionary<string, string> Params { get; set; }
    }
}
