/*
 * Saves and loads a target install config as JSON under a `targets` subfolder of the service
 * folder. Each file is named `<TargetPackage>_<TargetPlatform>`. The string overload builds the
 * config by copying source and campaign fields from the current service config, then delegates to
 * the object overload. All three methods report failure as false or null instead of throwing.
 */
using System.IO;

namespace NotifyCommon
{
    /// <summary>
    /// 更新包安装工具
    /// </summary>
    public static class TargetInstaller
    {
        /// <summary>
        /// 保存Target安装配置
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public static bool TrySaveTargetInstallConfig(TargetInstallConfig config)
        {
            try
            {
                // The `targets` folder is created on demand. Creating the service folder itself
                // can also throw, which is caught below.
                var serviceDir = Path.Combine(ServiceConfigUtility.ServiceDir, "targets");
                Directory.CreateDirectory(serviceDir);
                // The file has no extension. For example, package "app" and platform "Windows"
                // give a file named "app_Windows". A null part becomes empty, so a null platform
                // gives "app_".
                var configPath = Path.Combine(serviceDir, config.TargetPackage + "_" + config.TargetPlatform);
                File.WriteAllText(configPath, Newtonsoft.Json.JsonConvert.SerializeObject(config));
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// 保存Target安装配置
        /// </summary>
        /// <param name="targetPackage"></param>
        /// <param name="targetPlatform"></param>
        /// <returns></returns>
        public static bool TrySaveTargetInstallConfig(string targetPackage, string targetPlatform)
        {
            try
            {
                // Uses the throwing loader, not the fallback one, so a missing or invalid service
                // config returns false and writes nothing. `SourceName` is not copied and keeps
                // its empty default. `Params` refers to the same dictionary object as the loaded
                // config.
                var serviceConfig = ServiceConfigUtility.LoadServiceConfig();
                var config = new TargetInstallConfig()
                {
                    TargetPackage = targetPackage,
                    TargetPlatform = targetPlatform,
                    SourcePackage = serviceConfig.SourcePackage,
                    SourcePlatform = serviceConfig.SourcePlatform,
                    Sem_ClickId = serviceConfig.Sem_ClickId,
                    Sem_CreativeId = serviceConfig.Sem_CreativeId,
                    Sem_GroupId = serviceConfig.Sem_GroupId,
                    Sem_Kid = serviceConfig.Sem_Kid,
                    Sem_PlanId = serviceConfig.Sem_PlanId,
                    Params = serviceConfig.Params
                };
                return TrySaveTargetInstallConfig(config);
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// 尝试加载Target安装配置
        /// </summary>
        /// <param name="targetPackage"></param>
        /// <param name="targetPlatform"></param>
        /// <returns></returns>
        public static TargetInstallConfig TryLoadTargetInstallConfig(string targetPackage, string targetPlatform)
        {
            // Returns null both when no file exists for the package and platform pair and when
            // reading or parsing fails. Like saving, it creates the `targets` folder if needed.
            try
            {
                var serviceDir = Path.Combine(ServiceConfigUtility.ServiceDir, "targets");
                Directory.CreateDirectory(serviceDir);
                var configPath = Path.Combine(serviceDir, targetPackage + "_" + targetPlatform);
                if (!File.Exists(configPath))
                {
                    return null;
                }
                return Newtonsoft.Json.JsonConvert.DeserializeObject<TargetInstallConfig>(File.ReadAllText(configPath));
            }
            catch
            {
            }
            return null;
        }
    }

    /// <summary>
    /// 处理项值类型
    /// </summary>
    public enum InstallerValueType
    {
        /// <summary>
        /// 更新包连接
        /// </summary>
        Link,

        /// <summary>
        /// 阿里云OSS
        /// </summary>
        AliOss,

        /// <summary>
        /// 腾讯云COS
        /// </summary>
        TencentCos
    }
}
