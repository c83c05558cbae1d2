/*
 * Reads the install service's JSON config, which holds the source package, platform and campaign
 * ids. LoadServiceConfig throws when the file is missing or unreadable. LoadServiceConfigOrDefault
 * never throws and builds a fallback config instead.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace NotifyCommon
{
    /// <summary>
    /// 服务配置工具类
    /// </summary>
    public static class ServiceConfigUtility
    {
        /// <summary>
        /// 服务目录
        /// </summary>
        public static string ServiceDir
        {
            get
            {
                // Created on each read; it is the same folder as NotifyContext.ServiceDir.
                var serviceDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "pc_update_helper");
                Directory.CreateDirectory(serviceDir);
                return serviceDir;
            }
        }

        /// <summary>
        /// 安装服务配置文件路径
        /// </summary>
        public static string ServiceConfigPath => Path.Combine(ServiceDir, "PCUpdateConfig.json");

        /// <summary>
        /// 读取安装服务配置
        /// </summary>
        /// <returns>返回服务安装配置</returns>
        /// <exception cref="FileNotFoundException"></exception>
        public static ServiceInstallConfig LoadServiceConfig()
        {
            string content = File.ReadAllText(ServiceConfigPath);

            return JsonConvert.DeserializeObject<ServiceInstallConfig>(content);
        }

        /// <summary>
        /// 读取安装服务配置或返回默认
        /// </summary>
        /// <returns></returns>
        public static ServiceInstallConfig LoadServiceConfigOrDefault()
        {
            try
            {
                return LoadServiceConfig();
            }
            catch { }

            // Fallback order is the config file, then the plugin env file (both read through
            // NotifyContext), then fixed defaults. The campaign fields keep their empty-string
            // defaults.
            return new ServiceInstallConfig()
            {
                SourcePackage = NotifyContext.SourcePackage ?? "windows.netpower.powerfileopen",
                SourcePlatform = NotifyContext.SourcePlatform ?? Netpower.Models.App.PublishPlatform.COM_WIN7.ToString(),
            };
        }
    }
}
