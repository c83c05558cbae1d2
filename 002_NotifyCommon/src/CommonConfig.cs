/*
 * Holds the download infos and finds the one matching a source package, source platform and target
 * package. All three must match, ignoring case. A missing list or no match throws instead of
 * returning null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NotifyCommon
{
    /// <summary>
    /// 通用配置
    /// </summary>
    public class CommonConfig
    {
        /// <summary>
        /// 安装包下载信息
        /// </summary>
        public PackagePlatformConfigItem_DownloadInfo[] DownloadInfos { get; set; }

        /// <summary>
        /// 获取安装包目标包名的下载信息配置
        /// </summary>
        /// <param name="sourcePackage">源包名</param>
        /// <param name="sourcePlatform">源平台</param>
        /// <param name="targetPackage">目标包名</param>
        /// <returns>返回下载信息配置</returns>
        /// <exception cref="KeyNotFoundException">没有该目标包名的下载信息</exception>
        public PackagePlatformConfigItem_DownloadInfo GetDownloadInfoConfig(string sourcePackage, string sourcePlatform, string targetPackage)
        {
            // The first match wins, so among duplicate entries the order in the list decides. A
            // null DownloadInfos makes downloadInfo null through the ?. operator, which then leads
            // to the throw.
            var downloadInfo = DownloadInfos?.FirstOrDefault(p =>
                string.Equals(p.SourcePackage, sourcePackage, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(p.SourcePlatform, sourcePlatform, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(p.TargetPackage, targetPackage, StringComparison.OrdinalIgnoreCase));
            if (downloadInfo == null)
                throw new KeyNotFoundException($"No download info for {targetPackage} from {sourcePackage} on {sourcePlatform}");

            return downloadInfo;
        }
    }
}
