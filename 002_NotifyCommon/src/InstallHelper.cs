/*
 * Downloads a package named by a download info and starts it as its installer. The info names a
 * file on the config service; the service answers with the file's real address, as it does for the
 * plugin configs.
 */
using Netpower.Common.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace NotifyCommon
{
    /// <summary>
    /// 安装包下载安装工具类
    /// </summary>
    public static class InstallHelper
    {
        /// <summary>
        /// 获取下载链接
        /// </summary>
        /// <param name="downloadInfo">下载信息配置</param>
        /// <returns>返回下载链接</returns>
        public static async Task<string> GetDownloadUrlAsync(PackagePlatformConfigItem_DownloadInfo downloadInfo)
        {
            var url = "https://sem.config-service.example/pull/record/getAliDownloadInfo?bucketName=" + Uri.EscapeDataString(downloadInfo.BucketName) +
                "&filePath=" + Uri.EscapeDataString(downloadInfo.FilePath);
            using (var http = HttpClientFactory.Instance.Get())
            {
                // A 404 or any other failure status throws.
                var response = await http.GetAsync(url);
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();
                return JObject.Parse(content).SelectToken("data")?.Value<string>();
            }
        }

        /// <summary>
        /// 下载并安装
        /// </summary>
        /// <param name="downloadInfo">下载信息配置</param>
        /// <param name="callback">下载进度回调</param>
        public static async Task DownloadAndInstallAsync(PackagePlatformConfigItem_DownloadInfo downloadInfo, ProgressCallback callback)
        {
            var url = await GetDownloadUrlAsync(downloadInfo);
            var filePath = Path.Combine(Path.GetTempPath(), Path.GetFileName(downloadInfo.FilePath));

            using (var http = HttpClientFactory.Instance.Get())
            using (var response = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                var totalBytes = response.Content.Headers.ContentLength ?? -1;
                using (var source = await response.Content.ReadAsStreamAsync())
                using (var target = File.Create(filePath))
                {
                    var buffer = new byte[81920];
                    long receivedBytes = 0;
                    int read;
                    while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await target.WriteAsync(buffer, 0, read);
                        receivedBytes += read;
                        callback?.Invoke(receivedBytes, totalBytes);
                    }
                }
            }

            Process.Start(filePath, downloadInfo.Arguments ?? string.Empty);
        }
    }
}
