/*
 * Reads the common config, a JSON file in the service folder beside PCUpdateConfig.json, which
 * lists where each target package is downloaded from for a source package and platform.
 */
using Newtonsoft.Json;
using System.IO;

namespace NotifyCommon
{
    /// <summary>
    /// 通用配置工具类
    /// </summary>
    public static class CommonConfigUtility
    {
        /// <summary>
        /// 通用配置文件路径
        /// </summary>
        public static string CommonConfigPath => Path.Combine(ServiceConfigUtility.ServiceDir, "CommonConfig.json");

        /// <summary>
        /// 读取通用配置或返回默认
        /// </summary>
        /// <returns>返回通用配置，文件无法读取时返回空配置</returns>
        public static CommonConfig LoadCommonConfigOrDefault()
        {
            try
            {
                var config = JsonConvert.DeserializeObject<CommonConfig>(File.ReadAllText(CommonConfigPath));
                if (config != null)
                    return config;
            }
            catch { }

            return new CommonConfig();
        }
    }
}
