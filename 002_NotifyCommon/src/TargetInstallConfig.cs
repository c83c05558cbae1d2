namespace NotifyCommon
{
    /// <summary>
    /// 安装配置
    /// </summary>
    public class TargetInstallConfig : ServiceInstallConfig
    {
        /// <summary>
        /// 目标包名（实际安装包名）
        /// </summary>
        public string TargetPackage { get; set; }

        /// <summary>
        /// 目标平台 
        /// </summary>
        public string TargetPlatform { get; set; }
    }
}
