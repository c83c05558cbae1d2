namespace NotifyCommon
{
    /// <summary>
    /// 源包名和源平台对应的安装包下载信息
    /// </summary>
    public class PackagePlatformConfigItem_DownloadInfo
    {
        /// <summary>
        /// 源包名
        /// </summary>
        public string SourcePackage { get; set; }

        /// <summary>
        /// 源平台名
        /// </summary>
        public string SourcePlatform { get; set; }

        /// <summary>
        /// 目标包名
        /// </summary>
        public string TargetPackage { get; set; }

        /// <summary>
        /// 配置服务上的存储桶名
        /// </summary>
        public string BucketName { get; set; }

        /// <summary>
        /// 配置服务上的安装包路径
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// 安装包启动参数
        /// </summary>
        public string Arguments { get; set; }
    }
}
