/*
 * Static entry point shared by plugins. On load it starts analytics for known host processes and
 * tags them with the install and campaign fields read from the service config file. It resolves
 * folders under local application data and reads and writes a key=value env file beside the plugin
 * assembly. It also stores expiring JSON values in a per-plugin data folder. Plugin config and A/B
 * roles come from PluginConfigUtility, and TryInitPluginConfig adds those roles to analytics once
 * per config name. Package download info is built from the common and service configs and handed
 * to InstallHelper.
 */
using Netpower.Analysis;
using Netpower.Analysis.Models;
using Netpower.Common.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace NotifyCommon
{
    /// <summary>
    /// 通知上下文
    /// </summary>
    public static class NotifyContext
    {
        /// <summary>
        /// 插件版本
        /// </summary>
        private static Version _pluginVersion;

        /// <summary>
        /// 动态引用配置初始化标志
        /// </summary>
        private static readonly Dictionary<string, bool> s_r_cfg_init_flags;

        /// <summary>
        /// 构造函数
        /// </summary>
        static NotifyContext()
        {
            s_r_cfg_init_flags = new Dictionary<string, bool>();

            // Analytics starts automatically only when the host process file name matches one of
            // these names; any other host must call Init itself before using Analysis.
            string name = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            if (name == "NotifyLauncher" ||
                name == "NotifyToolkitUI" ||
                name == "PCUpdateCore" ||
                name == "PCUpdateHelper" ||
                name == "PowerFileOpen")
            {
                Init();
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public static void Init()
        {
            // The config is loaded once here, and the params handler below closes over this
            // instance, so later edits to the config file do not change the values it writes.
            var serviceConfig = LoadServiceConfigOrDefault();
            // A missing or unrecognized platform name falls back to COM_WIN7.
            if (!Enum.TryParse<Netpower.Models.App.PublishPlatform>(serviceConfig.SourcePlatform, out var sourcePlatform))
                sourcePlatform = Netpower.Models.App.PublishPlatform.COM_WIN7;

            // The app version comes from PluginVersion, so package.json is read at this point; the
            // first-install, first-launch and last-update fields are passed as zero.
            var analysisManager = AnalysisManager.Instance.InitByLocalPC(new AnalysisApiConfig(), new AnalysisAppOptions()
            {
                AppVersion = PluginVersion.ToString(),
                Package = "windows.netpower.powerfileopen",
                Platform = sourcePlatform,
                FirstInstall = 0,
                FirstLaunch = 0,
                LastUpdate = 0,
            });
            // Whenever the handler is applied, it copies the campaign keyword, creative, group,
            // plan and click ids, plus the source package and platform, into the analytics user
            // info.
            analysisManager.UseParamsHandler(options =>
            {
                options.Params.UserInfo["kid"] = serviceConfig.Sem_Kid;
                options.Params.UserInfo["creativeid"] = serviceConfig.Sem_CreativeId;
                options.Params.UserInfo["groupid"] = serviceConfig.Sem_GroupId;
                options.Params.UserInfo["planid"] = serviceConfig.Sem_PlanId;
                options.Params.UserInfo["qhclickid"] = serviceConfig.Sem_ClickId;
                options.Params.UserInfo["SourcePackage"] = serviceConfig.SourcePackage;
                options.Params.UserInfo["SourcePlatform"] = serviceConfig.SourcePlatform;

                // Extra params are added with a Source_ prefix, e.g. a param channel=abc becomes
                // the key Source_channel with value abc; a null or empty Params adds nothing.
                if (serviceConfig.Params?.Count > 0)
                {
                    foreach (var item in serviceConfig.Params)
                    {
                        options.Params.UserInfo["Source_" + item.Key] = item.Value;
                    }
                }
            });
        }

        /// <summary>
        /// 统计
        /// </summary>
        public static AnalysisManager Analysis => AnalysisManager.Instance;

        /// <summary>
        /// 服务目录
        /// </summary>
        public static string ServiceDir
        {
            get
            {
                // Creates the folder on every read so callers can write to the returned path
                // directly; it is the same folder as ServiceConfigUtility.ServiceDir.
                var serviceDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "pc_update_helper");
                Directory.CreateDirectory(serviceDir);
                return serviceDir;
            }
        }

        /// <summary>
        /// 通知器目录
        /// </summary>
        public static string NotifyDir
        {
            get
            {
                // Same root as PluginConfigUtility.ServiceDir, so plugin data and plugin configs
                // both live under it.
                var notifyDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "pc_update_notify");
                Directory.CreateDirectory(notifyDir);
                return notifyDir;
            }
        }

        /// <summary>
        /// 当前插件目录完整路径
        /// </summary>
        public static string CurrentPluginDirectory => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// 当前插件目录名称
        /// </summary>
        public static string CurrentPluginDirectoryName => Path.GetFileName(CurrentPluginDirectory);

        /// <summary>
        /// 源平台
        /// </summary>
        public static string SourcePlatform 
        {
            get 
            {
                try
                {
                    // The service config file wins. A null value, or a missing or unreadable file,
                    // falls back to the SourcePlatform entry in the plugin env file, which may
                    // itself be null.
                    return ServiceConfigUtility.LoadServiceConfig().SourcePlatform ?? GetEnvValue("SourcePlatform");
                }
                catch { }

                return GetEnvValue("SourcePlatform");
            }
        }

        /// <summary>
        /// 源包名
        /// </summary>
        public static string SourcePackage 
        {
            get 
            {
                try
                {
                    // Same fallback order as SourcePlatform: the service config file first, then
                    // the env file entry.
                    return ServiceConfigUtility.LoadServiceConfig().SourcePackage ?? GetEnvValue("SourcePackage");
                }
                catch { }

                return GetEnvValue("SourcePackage");
            }
        }

        /// <summary>
        /// 插件版本
        /// </summary>
        public static Version PluginVersion
        {
            get
            {
                // The version is cached only once it has been found; if both sources fail, every
                // call tries again and returns 0.0.
                if (_pluginVersion == null)
                {
                    // 从 package.json 读取插件的版本
                    try
                    {
                        var packageJsonPath = Path.Combine(CurrentPluginDirectory, "package.json");
                        if (File.Exists(packageJsonPath))
                        {
                            // Reads the top-level Version token. A missing token gives null,
                            // Version.Parse then throws, and the catch moves on to the entry
                            // assembly version.
                            var version = JObject.Parse(File.ReadAllText(packageJsonPath)).SelectToken("Version")?.Value<string>();
                            _pluginVersion = Version.Parse(version);
                        }
                    }
                    catch { }

                    if (_pluginVersion == null)
                    {
                        try
                        {
                            // This fallback is the version of the host process's entry assembly,
                            // not of the plugin assembly.
                            _pluginVersion = Assembly.GetEntryAssembly().GetName().Version;
                        }
                        catch { }
                    }
                }

                return _pluginVersion ?? new Version();
            }
        }

        /// <summary>
        /// 读取插件环境变量
        /// </summary>
        /// <returns>返回环境变量字典</returns>
        private static PluginEnvironmentDictionary LoadPluginEnvironment()
        {
            // The dictionary ignores key case, so KEY and key in the file are one entry and the
            // later line wins.
            PluginEnvironmentDictionary plugEnvDic = new PluginEnvironmentDictionary();
            //
            // 读取环境变量文件
            try
            {
                // The env file sits beside the plugin assembly, so each plugin folder has its own;
                // a missing file yields an empty dictionary.
                var envFile = Path.Combine(CurrentPluginDirectory, "env");
                if (!File.Exists(envFile))
                {
                    return plugEnvDic;
                }

                foreach (string envStr in File.ReadAllLines(envFile))
                {
                    // Splits at the first '=' only: 'a=b=c' gives key 'a' and value 'b=c', 'a='
                    // gives an empty value, and lines without '=' are ignored.
                    int spIndex = envStr.IndexOf('=');
                    if (spIndex >= 0)
                    {
                        string key = envStr.Substring(0, spIndex);
                        string val = string.Empty;
                        if (spIndex < envStr.Length - 1)
                            val = envStr.Substring(spIndex + 1);

                        plugEnvDic[key] = val;
                    }
                }
            }
            catch { }
            // If reading fails partway, the entries parsed before the failure are still returned.
            return plugEnvDic;
        }

        /// <summary>
        /// 保存插件环境变量
        /// </summary>
        /// <param name="envDic">插件的环境变量集合</param>
        /// <returns>返回是否保存成功</returns>
        private static bool SavePluginEnvironment(PluginEnvironmentDictionary envDic)
        {
            try
            {
                var envFile = Path.Combine(CurrentPluginDirectory, "env");

                // Rewrites the whole file as key=value lines in dictionary order, so every loaded
                // key is written back along with the changed one.
                var content = string.Join(Environment.NewLine, envDic.Select(p => p.Key + "=" + p.Value));
                File.WriteAllText(envFile, content);
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// 获取环境变量
        /// </summary>
        /// <param name="key">环境变量key</param>
        /// <returns>返回该环境变量的值</returns>
        public static string GetEnvValue(string key)
        {
            // The file is read again on every call and nothing is cached, so a change written by
            // another process is seen on the next call.
            var plugEnvDic = LoadPluginEnvironment();
            if (plugEnvDic.TryGetValue(key, out var value))
                return value;

            return null;
        }

        /// <summary>
        /// 设置环境变量的值
        /// </summary>
        /// <param name="key">环境变量的key</param>
        /// <param name="value">环境变量值</param>
        public static void SetEnvValue(string key, string value)
        {
            // Reads the current set, replaces or adds one key, and rewrites the whole file.
            var plugEnvDic = LoadPluginEnvironment();

            plugEnvDic[key] = value;

            // A failed write throws, so TrySetEnvValue reports it as false.
            if (!SavePluginEnvironment(plugEnvDic))
                throw new IOException("The plugin env file could not be written.");
        }

        /// <summary>
        /// 尝试设置环境变量的值
        /// </summary>
        /// <param name="key">环境变量的key</param>
        /// <param name="value">环境变量值</param>
        /// <returns>返回是否保存成功</returns>
        public static bool TrySetEnvValue(string key, string value)
        {
            try
            {
                SetEnvValue(key, value);
                return true;
            }
            catch { }
            return false;
        }
        
        /// <summary>
        /// 获取上次通知时间
        /// </summary>
        public static DateTime? GetLastNotifyTime()
        {
            string lastShowTimeStr = null;
            // The stored text is parsed with the current culture's date rules; a missing or
            // unparsable value yields null.
            if (LoadPluginEnvironment().TryGetValue("LAST_SHOW_TIME", out lastShowTimeStr))
            {
                if (DateTime.TryParse(lastShowTimeStr, out var lastShowTime))
                    return lastShowTime;
            }

            return null;
        }

        /// <summary>
        /// 获取插件首次安装时间
        /// </summary>
        public static DateTime? GetInstallTime()
        {
            string installTimeStr = null;
            // Key lookup ignores case; a missing or unparsable InstallTime yields null.
            if (LoadPluginEnvironment().TryGetValue("InstallTime", out installTimeStr))
            {
                if (DateTime.TryParse(installTimeStr, out var installTime))
                    return installTime;
            }

            return null;
        }

        #region 插件数据

        /// <summary>
        /// Wrapper written to each data file: the value plus an optional absolute expiry in local
        /// time.
        /// </summary>
        private class InnerData<T>
        {
            public DateTime? ExpiredTime { get; set; }
            public T Value { get; set; }

            public bool IsExpired()
            {
                // Without an expiry the value never expires. Otherwise it counts as expired from
                // the moment ExpiredTime is reached: an expiry of 10:00 is still valid at 09:59
                // and expired at 10:00.
                if (ExpiredTime == null)
                    return false;

                if (ExpiredTime.Value > DateTime.Now)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// 插件数据目录
        /// </summary>
        public static string DataDir => Path.Combine(NotifyDir, "PluginDatas", CurrentPluginDirectoryName);

        /// <summary>
        /// 获取数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T GetData<T>(string key)
        {
            // Each key maps to <key>.json in the plugin's data folder, and the key is used as the
            // file name exactly as given.
            var dataDir = DataDir;
            Directory.CreateDirectory(dataDir);
            var filePath = Path.Combine(dataDir, key + ".json");

            // A missing entry and an expired entry both return default; an expired file stays on
            // disk until it is overwritten or removed.
            if (!File.Exists(filePath))
                return default;

            // Malformed JSON or an IO error throws here; TryGetData is the form that does not
            // throw.
            var data = JsonConvert.DeserializeObject<InnerData<T>>(File.ReadAllText(filePath));
            if (data.IsExpired())
                return default;

            return data.Value;
        }

        /// <summary>
        /// 尝试获取数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool TryGetData<T>(string key, out T value)
        {
            // A missing or expired entry, or a null result, counts as not found, which makes
            // GetOrSetData create a new value; a stored default such as 0 counts as found.
            value = default;
            try
            {
                var filePath = Path.Combine(DataDir, key + ".json");
                if (!File.Exists(filePath) || JsonConvert.DeserializeObject<InnerData<T>>(File.ReadAllText(filePath)).IsExpired())
                    return false;

                value = GetData<T>(key);
                return value != null;
            }
            catch{ }
            return false;
        }

        /// <summary>
        /// 获取或设置数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="expiredTime"></param>
        /// <param name="valueCreator"></param>
        /// <returns></returns>
        public static T GetOrSetData<T>(string key, TimeSpan? expiredTime, Func<string, T> valueCreator)
        {
            try
            {
                // A stored, unexpired value is returned without calling valueCreator.
                if (TryGetData<T>(key, out var value))
                    return value;

                // The created value is returned only if it was saved. A null value (SetData
                // rejects null), a failed write or an exception from valueCreator all return
                // default.
                value = valueCreator(key);
                if (TrySetData(key, value, expiredTime))
                    return value;
            }
            catch { }

            return default;
        }

        /// <summary>
        /// 设置数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="expiredTime"></param>
        public static void SetData<T>(string key, T value, TimeSpan? expiredTime)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            var dataDir = DataDir;
            Directory.CreateDirectory(dataDir);
            var filePath = Path.Combine(dataDir, key + ".json");

            var data = new InnerData<T>()
            {
                Value = value,
            };
            // The expiry is absolute local time fixed at save: one hour saved at 14:00 expires at
            // 15:00. A null expiry means the value never expires.
            if (expiredTime != null)
                data.ExpiredTime = DateTime.Now.Add(expiredTime.Value);

            var content = JsonConvert.SerializeObject(data);
            // Overwrites any earlier entry for the same key.
            File.WriteAllText(filePath, content);
        }

        /// <summary>
        /// 尝试设置数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="expiredTime"></param>
        /// <returns></returns>
        public static bool TrySetData<T>(string key, T value, TimeSpan? expiredTime)
        {
            try
            {
                SetData(key, value, expiredTime);
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool RemoveData(string key)
        {
            try
            {
                // A missing folder or file already means the key is gone, so both count as
                // success.
                var dataDir = DataDir;
                if (!Directory.Exists(dataDir))
                    return true;

                var filePath = Path.Combine(dataDir, key + ".json");
                if (!File.Exists(filePath))
                    return true;

                File.Delete(filePath);
                return true;
            }
            catch { }
            return false;
        }

        #endregion

        #region 服务安装配置文件

        /// <summary>
        /// 读取服务安装配置或返回默认
        /// </summary>
        /// <returns></returns>
        public static ServiceInstallConfig LoadServiceConfigOrDefault()
        {
            // Never throws: when the config file cannot be read, it falls back to built-in source
            // package and platform values.
            return ServiceConfigUtility.LoadServiceConfigOrDefault();
        }

        #endregion

        #region 安装包

        /// <summary>
        /// 获取安装包目标包名的下载信息配置
        /// </summary>
        /// <param name="targetPackage">目标包名</param>
        /// <returns>返回安装包目标包名的下载信息配置</returns>
        public static PackagePlatformConfigItem_DownloadInfo GetDownloadInfoConfig(string targetPackage)
        {
            // Source package and platform come from the service config or its fallback, so the
            // download info depends on the install channel as well as on the target package.
            var commonConfig = CommonConfigUtility.LoadCommonConfigOrDefault();
            var serviceConfig = ServiceConfigUtility.LoadServiceConfigOrDefault();

            return commonConfig.GetDownloadInfoConfig(serviceConfig.SourcePackage, serviceConfig.SourcePlatform, targetPackage);
        }

        /// <summary>
        /// 尝试获取安装包目标包名的下载信息配置
        /// </summary>
        /// <param name="targetPackage">目标包名</param>
        /// <returns>返回安装包目标包名的下载信息配置</returns>
        public static PackagePlatformConfigItem_DownloadInfo TryGetDownloadInfoConfig(string targetPackage)
        {
            // Any failure while loading the configs or finding the entry becomes null.
            try
            {
                return GetDownloadInfoConfig(targetPackage);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// 下载并安装
        /// </summary>
        /// <param name="downloadInfo">下载信息配置</param>
        /// <param name="callback">下载进度回调</param>
        /// <returns></returns>
        public static async Task DownloadAndInstallAsync(PackagePlatformConfigItem_DownloadInfo downloadInfo, ProgressCallback callback)
        {
            await InstallHelper.DownloadAndInstallAsync(downloadInfo, callback);
        }

        /// <summary>
        /// 获取下载链接
        /// </summary>
        /// <param name="downloadInfo">下载信息配置</param>
        /// <returns>返回下载链接</returns>
        public static async Task<string> GetDownloadUrlAsync(PackagePlatformConfigItem_DownloadInfo downloadInfo)
        {
            return await InstallHelper.GetDownloadUrlAsync(downloadInfo);
        }

        /// <summary>
        /// 获取下载链接
        /// </summary>
        /// <param name="targetPackage">目标包名</param>
        /// <returns>返回下载链接</returns>
        /// <exception cref="Exception"></exception>
        public static async Task<string> GetDownloadUrlAsync(string targetPackage)
        {
            // Because the method is async, a failure inside GetDownloadInfoConfig surfaces when
            // the returned task is awaited, not at the call.
            return await InstallHelper.GetDownloadUrlAsync(GetDownloadInfoConfig(targetPackage));
        }

        #endregion

        #region 插件配置

        /// <summary>
        /// 初始化配置
        /// </summary>
        /// <param name="name">插件配置名称</param>
        /// <returns>返回是否初始化成功</returns>
        public static bool TryInitPluginConfig(string name)
        {
            // PluginConfigUtility keeps one active config, so initializing a different name
            // replaces the config and the roles used by IsRole, GetRole and
            // GetCustomDataOrDefault.
            if (PluginConfigUtility.TryInit(name))
            {
                // The flag lets each config name register its analytics handler only once, so
                // repeated calls do not add the same handler again; it is set only after a
                // successful init.
                if (!s_r_cfg_init_flags.ContainsKey(name))
                {
                    s_r_cfg_init_flags[name] = true;

                    // GetRoles returns a copy, so the handler keeps the roles as they were at the
                    // first init, even if a later init reassigns them.
                    var roles = PluginConfigUtility.GetRoles();

                    AnalysisManager.Instance.Builder.UseParamsHandler(options =>
                    {
                        foreach (var item in roles)
                        {
                            // Each A/B test name becomes a user info key that holds the assigned
                            // role.
                            options.Params.UserInfo[item.Key] = item.Value;
                        }
                    });
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// 是否符合AB测试角色
        /// </summary>
        /// <param name="abName">AB测试名称</param>
        /// <param name="roleName">角色名称</param>
        public static bool IsRole(string abName, string roleName)
        {
            // The comparison ignores case and treats a test with no assigned role as role A.
            return PluginConfigUtility.IsRole(abName, roleName);
        }

        /// <summary>
        /// 获取角色名称
        /// </summary>
        /// <param name="abName">AB测试名称</param>
        public static string GetRole(string abName)
        {
            // Returns A when the test has no assigned role.
            return PluginConfigUtility.GetRole(abName);
        }

        /// <summary>
        /// 获取插件自定义数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>返回自定义数据，如果数据不存在则返回新的实例</returns>
        public static T GetCustomDataOrDefault<T>() where T : class, new()
        {
            // Null when no config is loaded, the config has no custom data, or the data cannot be
            // converted to T; a new T is returned instead, so callers never get null.
            var data = PluginConfigUtility.GetCustomDataOrDefault<T>();
            if (data == null)
            {
                data = new T();
            }

            return data;
        }

        #endregion

        /// <summary>
        /// 获取日志类别
        /// </summary>
        /// <returns></returns>
        private static string GetLogCategory()
        {
            // The plugin's folder name, the same value as CurrentPluginDirectoryName.
            return Path.GetFileName(CurrentPluginDirectory);
        }

        /// <summary>
        /// 启用日志
        /// </summary>
        public static bool EnabledLog { get; set; } = false;

        /// <summary>
        /// 调试日志输出
        /// </summary>
        /// <param name="message"></param>
        public static void Debug(string message, [System.Runtime.CompilerServices.CallerMemberName] string source = null)
        {
        }

        /// <summary>
        /// 常规日志输出
        /// </summary>
        /// <param name="message"></param>
        public static void Info(string message, [System.Runtime.CompilerServices.CallerMemberName] string source = null)
        {
        }

        /// <summary>
        /// 警告日志输出
        /// </summary>
        /// <param name="message"></param>
        public static void Warning(string message, [System.Runtime.CompilerServices.CallerMemberName] string source = null)
        {
        }

        /// <summary>
        /// 错误日志输出
        /// </summary>
        /// <param name="message"></param>
        public static void Error(string message, [System.Runtime.CompilerServices.CallerMemberName] string source = null)
        {
        }
    }
}
