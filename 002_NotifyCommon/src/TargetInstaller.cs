/*
 * Saves and loads, for each target package and platform, a copy of the install channel and
 * campaign fields, so the values that came with this install can be read again for that target.
 * Files live in ServiceDir/targets and are named <package>_<platform>. TargetInstallConfig extends
 * ServiceInstallConfig with the two target fields.
 */
using Newtonsoft.Json;
using System.IO;

namespace NotifyCommon
{
    /// <summary>
    /// Every method catches all exceptions and reports failure as false or null.
    /// </summary>
    public static class TargetInstaller
    {
        /// <summary>
        /// 尝试保存目标的安装配置
        /// </summary>
        /// <param name="config">config</param>
        /// <returns>返回是否保存成功</returns>
        public static bool TrySaveTargetInstallConfig(TargetInstallConfig config)
        {
            try
            {
                var targetsDir = Path.Combine(ServiceConfigUtility.ServiceDir, "targets");
                Directory.CreateDirectory(targetsDir);
                // The file has no extension: package p and platform w give the file p_w, and a
                // later save for the same pair overwrites it.
                var targetConfigPath = Path.Combine(targetsDir, config.TargetPackage + "_" + config.TargetPlatform);
                File.WriteAllText(targetConfigPath, JsonConvert.SerializeObject(config));
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// 尝试保存目标的安装配置
        /// </summary>
        /// <param name="targetPackage">目标包名</param>
        /// <param name="targetPlatform">目标平台</param>
        /// <returns>返回是否保存成功</returns>
        public static bool TrySaveTargetInstallConfig(string targetPackage, string targetPlatform)
        {
            try
            {
                // Uses the loader that throws, so without a readable service config nothing is
                // saved and false is returned.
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
                    Params = serviceConfig.Params,
                };

                return TrySaveTargetInstallConfig(config);
            }
            catch { }
            return false;
        }

        /// <summary>
        /// 尝试加载目标安装配置
        /// </summary>
        /// <param name="targetPackage"></param>
        /// <param name="targetPlatform"></param>
        /// <returns></returns>
        public static TargetInstallConfig TryLoadTargetInstallConfig(string targetPackage, string targetPlatform)
        {
            try
            {
                var targetsDir = Path.Combine(ServiceConfigUtility.ServiceDir, "targets");
                // The folder is created even when only reading.
                Directory.CreateDirectory(targetsDir);
                var targetConfigPath = Path.Combine(targetsDir, targetPackage + "_" + targetPlatform);
                // A missing file, unreadable content or an invalid path all yield null.
                if (!File.Exists(targetConfigPath))
                    return null;

                var content = File.ReadAllText(targetConfigPath);
                return JsonConvert.DeserializeObject<TargetInstallConfig>(content);
            }
            catch { }
            return null;
        }
    }
}
