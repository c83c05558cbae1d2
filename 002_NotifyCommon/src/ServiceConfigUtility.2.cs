/*
 * Locates and reads the shared service install config, a JSON file in a folder under the user's
 * local application data. It falls back to fixed source values when that file cannot be loaded.
 * `ServiceInstallConfig` is the shape of that file and the base for target configs.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace NotifyCommon
{

    /// <summary>
    /// 服务配置工具
    /// </summary>
    internal static class ServiceConfigUtility
    {
        /// <summary>
        /// 服务路径
        /// </summary>
        public static string ServiceDir
        {
            // Creates the folder on every access if it is missing, so callers can write into it
            // directly. The call can throw when the folder cannot be created.
            get
            {
                var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "pc_update_helper");
                Directory.CreateDirectory(directory);
                return directory;
            }
        }

        /// <summary>
        /// 服务配置路径
        /// </summary>
        public static string ServiceConfigPath
        {
            get { return Path.Combine(ServiceDir, "PCUpdateConfig.json"); }
        }

        /// <summary>
        /// 加载服务配置
        /// </summary>
        /// <returns></returns>
        public static ServiceInstallConfig LoadServiceConfig()
        {
            // Throws when the file is missing, unreadable or not valid JSON. `TargetInstaller`
            // relies on that exception to skip saving.
            var fullconfig = Newtonsoft.Json.JsonConvert.DeserializeObject<ServiceInstallConfig>(File.ReadAllText(ServiceConfigPath));
            return fullconfig;
        }

        /// <summary>
        /// 加载服务配置
        /// </summary>
        /// <returns></returns>
        public static ServiceInstallConfig LoadServiceConfigOrDefault()
        {
            // Any failure of `LoadServiceConfig` is hidden here.
            try
            {
                return LoadServiceConfig();
            }
            catch
            {
            }
            // In the fallback, only the source package and platform are set. The other string
            // fields keep their empty defaults and `Params` stays null.
            return new ServiceInstallConfig()
            {
                SourcePackage = "windows.torlavex.powerfileopen",
                SourcePlatform = Torlavex.Models.App.PublishPlatform.Windows.ToString(),
            };
        }
    }

    /// <summary>
    /// 安装配置
    /// </summary>
    public class ServiceInstallConfig
    {
        /// <summary>
        /// 来源名称
        /// </summary>
        public string SourceName { get; set; } = string.Empty;

        /// <summary>
        /// 来源包名
        /// </summary>
        public string SourcePackage { get; set; } = string.Empty;

        /// <summary>
        /// 来源平台 
        /// </summary>
        public string SourcePlatform { get; set; } = string.Empty;

        /// <summary>
        /// SEM计划ID
        /// </summary>
        public string Sem_PlanId { get; set; } = string.Empty;

        /// <summary>
        /// 创意ID
        /// </summary>
        public string Sem_CreativeId { get; set; } = string.Empty;

        /// <summary>
        /// 关键词ID
        /// </summary>
        public string Sem_Kid { get; set; } = string.Empty;

        /// <summary>
        /// SEM分组ID
        /// </summary>
        public string Sem_GroupId { get; set; } = string.Empty;

        /// <summary>
        /// 点击ID
        /// </summary>
        public string Sem_ClickId { get; set; } = string.Empty;

        /// <summary>
        /// 合作渠道透传数据/额外参数数据
        /// </summary>
        public Dictionary<string, string> Params { get; set; }
    }
}
