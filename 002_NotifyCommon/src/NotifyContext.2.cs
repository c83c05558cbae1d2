/*
 * Holds a plugin's shared state and settings through static members. On first use it reads the
 * service install config and starts the analytics manager with the source platform from that
 * config. Plugin settings live in an `env` file of `key=value` lines beside the plugin assembly.
 * The file is re-read on every get and rewritten whole on every set, with no caching. Cached data
 * is stored as one JSON file per key under a `Data` folder, each wrapping the value with an
 * optional absolute expiry time. Download-info lookups combine the source package and platform
 * from the `env` file with a caller-supplied target.
 */
using Torlavex.Analysis;
using Torlavex.Analysis.Models;
using Torlavex.Models.App;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace NotifyCommon
{
    /// <summary>
    /// 通知上下文
    /// </summary>
    public static class NotifyContext
    {
        /// <summary>
        /// Runs once, before the first access to any member of the class. The platform comes from
        /// the service config, not from the `env` file behind `SourcePlatform`. If that text does
        /// not parse as a `PublishPlatform` name or number (for example an empty string), the
        /// platform falls back to Windows.
        /// </summary>
        static NotifyContext()
        {
            var srouceEnv = LoadServiceConfigOrDefault();
            var srouce = Enum.TryParse<PublishPlatform>(srouceEnv.SourcePlatform, out var p) ? p : PublishPlatform.Windows;
            AnalysisManagerLocalEx.InitByLocalPC(AnalysisManager.Instance, new AnalysisApiConfig(), new AnalysisAppOptions()
            {
                AppVersion = Assembly.GetEntryAssembly().GetName().Version.ToString(),
                Package = "windows.torlavex.powerfileopen",
                Platform = srouce,
                FirstInstall = 0,
                FirstLaunch = 0,
                LastUpdate = 0,
            });
        }

        /// <summary>
        /// 当前插件目录
        /// </summary>
        public static string CurrentPluginDirectory
        {
            // Uses the location of the assembly containing this class, so the `env` file and the
            // `Data` folder sit beside that DLL, not beside the host executable.
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        /// <summary>
        /// 当前插件的来源平台信息
        /// </summary>
        public static string SourcePlatform => GetEnvValue("SourcePlatform");

        /// <summary>
        /// 当前插件的来源包名信息
        /// </summary>
        public static string SourcePackage => GetEnvValue("SourcePackage");

        /// <summary>
        /// Each line is split at its first '=', so "a=b=c" gives key "a" and value "b=c", and "k="
        /// gives key "k" with an empty value. Lines without '=' are skipped, and a later duplicate
        /// key overwrites an earlier one. Key comparison ignores case. Keys and values are not
        /// trimmed. A missing file gives an empty dictionary. Any exception returns whatever was
        /// collected before it.
        /// </summary>
        private static PluginEnvironmentDictionary LoadPluginEnvironment()
        {
            PluginEnvironmentDictionary res = new PluginEnvironmentDictionary();
            try
            {
                var envfile = Path.Combine(CurrentPluginDirectory, "env");
                if (!File.Exists(envfile))
                {
                    return res;
                }
                var list_str = File.ReadAllLines(envfile);
                foreach (var str in list_str)
                {
                    var splitindex = str.IndexOf('=');
                    if (splitindex >= 0)
                    {
                        var key = str.Substring(0, splitindex);
                        var value = string.Empty;
                        if (splitindex < str.Length - 1)
                        {
                            value = str.Substring(splitindex + 1);
                        }
                        res[key] = value;
                    }
                }
                return res;
            }
            catch
            {
            }
            return res;
        }

        /// <summary>
        /// Rewrites the whole file from the dictionary's current contents, one `key=value` per
        /// line. It returns false instead of throwing when the write fails.
        /// </summary>
        private static bool SavePluginEnvironment(PluginEnvironmentDictionary envDic)
        {
            try
            {
                var envfile = Path.Combine(CurrentPluginDirectory, "env");
                var list_enumrable = envDic.Select(p => p.Key + "=" + p.Value);
                var str = string.Join(Environment.NewLine, list_enumrable);
                File.WriteAllText(envfile, str);
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Reads the file from disk on each call. It returns null when the file or the key is
        /// absent, and matches keys without regard to case.
        /// </summary>
        public static string GetEnvValue(string key)
        {
            if (LoadPluginEnvironment().TryGetValue(key, out var value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Performs a read-modify-write of the entire file, so other keys are kept. A failed write
        /// surfaces as an `IOException` rather than a false return.
        /// </summary>
        public static void SetEnvValue(string key, string value)
        {
            var dic = LoadPluginEnvironment();
            dic[key] = value;
            if (!SavePluginEnvironment(dic))
            {
                throw new IOException("The plugin env file could not be written.");
            }
        }

        /// <summary>
        /// Swallows every exception from `SetEnvValue`, including its `IOException`, and reports it
        /// only as false.
        /// </summary>
        public static bool TrySetEnvValue(string key, string value)
        {
            try
            {
                SetEnvValue(key, value);
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// The stored text is parsed with `DateTime.TryParse` under the current culture. A missing
        /// or unparsable value yields null rather than an exception.
        /// </summary>
        public static DateTime? GetLastNotifyTime()
        {
            if (LoadPluginEnvironment().TryGetValue("LAST_SHOW_TIME", out var time) && DateTime.TryParse(time, out var dttime))
            {
                return dttime;
            }
            return null;
        }

        /// <summary>
        /// Uses the same lookup and parsing as `GetLastNotifyTime`, but for the `InstallTime` key.
        /// </summary>
        public static DateTime? GetInstallTime()
        {
            if (LoadPluginEnvironment().TryGetValue("InstallTime", out var time) && DateTime.TryParse(time, out var dttime))
            {
                return dttime;
            }
            return null;
        }

        /// <summary>
        /// The key is used directly as the file name `&lt;key&gt;.json`. The `Data` folder is
        /// created even on a read. An expired entry returns the default of T, but its file stays on
        /// disk. Malformed JSON throws to the caller.
        /// </summary>
        public static T GetData<T>(string key)
        {
            var datafolder = Path.Combine(CurrentPluginDirectory, "Data");
            Directory.CreateDirectory(datafolder);
            var datafile = Path.Combine(datafolder, key + ".json");
            if (!File.Exists(datafile))
            {
                return default(T);
            }
            var obj = JsonConvert.DeserializeObject<InnerData<T>>(File.ReadAllText(datafile));
            if (obj.IsExpired())
            {
                return default(T);
            }
            return obj.Value;
        }

        public static bool TryGetData<T>(string key, out T value)
        {
            value = default(T);
            try
            {
                // A missing or expired entry counts as missing, as does a null reference type,
                // while a stored default value type (e.g. 0 for int) counts as found.
                var datafile = Path.Combine(CurrentPluginDirectory, "Data", key + ".json");
                // Expiry is checked here before `GetData` runs, so an expired entry reports false
                // instead of a found default. Any read or parse exception also ends in false.
                if (!File.Exists(datafile) || JsonConvert.DeserializeObject<InnerData<T>>(File.ReadAllText(datafile)).IsExpired())
                {
                    return false;
                }
                value = GetData<T>(key);
                return value != null;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Returns the stored value when `TryGetData` finds one. Otherwise it calls `valueCreator`
        /// with the key and stores the result. If the creator throws, nothing is stored and the
        /// default of T is returned. If storing fails, the default is also returned. For example, a
        /// creator that returns null makes `SetData` throw `ArgumentNullException`, so the caller
        /// gets the default.
        /// </summary>
        public static T GetOrSetData<T>(string key, TimeSpan? expiredTime, Func<string, T> valueCreator)
        {
            if (TryGetData<T>(key, out var value))
            {
                return value;
            }
            try
            {
                value = valueCreator(key);
            }
            catch
            {
                return default(T);
            }
            if (TrySetData<T>(key, value, expiredTime))
            {
                return value;
            }
            return default(T);
        }

        /// <summary>
        /// Expiry is absolute and counted from the moment of saving. For example, a 2-hour span
        /// saved at 10:00 expires at 12:00. A null span means the entry never expires. An existing
        /// file for the key is overwritten.
        /// </summary>
        public static void SetData<T>(string key, T value, TimeSpan? expiredTime)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            var datafolder = Path.Combine(CurrentPluginDirectory, "Data");
            Directory.CreateDirectory(datafolder);
            var datafile = Path.Combine(datafolder, key + ".json");
            var inner = new InnerData<T>
            {
                Value = value
            };
            if (expiredTime != null)
            {
                inner.ExpiredTime = DateTime.Now.Add(expiredTime.Value);
            }
            var str = JsonConvert.SerializeObject(inner);
            File.WriteAllText(datafile, str);
        }

        public static bool TrySetData<T>(string key, T value, TimeSpan? expiredTime)
        {
            try
            {
                SetData<T>(key, value, expiredTime);
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Returns true both when the file was deleted and when there was nothing to delete. It
        /// returns false only when an exception occurs.
        /// </summary>
        public static bool RemoveData(string key)
        {
            try
            {
                var datafolder = Path.Combine(CurrentPluginDirectory, "Data");
                if (!Directory.Exists(datafolder))
                {
                    return true;
                }
                var datafile = Path.Combine(datafolder, key + ".json");
                if (!File.Exists(datafile))
                {
                    return true;
                }
                File.Delete(datafile);
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Defines the JSON shape of each data file: an optional `ExpiredTime` next to the stored
        /// `Value`.
        /// </summary>
        private class InnerData<T>
        {
            public DateTime? ExpiredTime { get; set; }
            public T Value { get; set; }

            /// <summary>
            /// Compares against local `DateTime.Now`. An expiry exactly equal to the current time
            /// already counts as expired.
            /// </summary>
            public bool IsExpired()
            {
                if (ExpiredTime == null)
                {
                    return false;
                }
                if (ExpiredTime.Value > DateTime.Now)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 加载服务安装配置
        /// </summary>
        /// <returns></returns>
        public static ServiceInstallConfig LoadServiceConfigOrDefault()
        {
            // Never throws. When the service config file is missing or unreadable, it returns the
            // built-in defaults from `ServiceConfigUtility`.
            return ServiceConfigUtility.LoadServiceConfigOrDefault();
        }

        /// <summary>
        /// 加载通用配置
        /// </summary>
        /// <returns></returns>
        public static PackagePlatformConfigItem_DownloadInfo GetDownloadInfoConfig(string targetPackage)
        {
            return GetDownloadInfoConfig(targetPackage, null);
        }

        /// <summary>
        /// 加载通用配置
        /// </summary>
        /// <returns></returns>
        public static PackagePlatformConfigItem_DownloadInfo GetDownloadInfoConfig(string targetPackage, string targetPlatform)
        {
            // The source package and platform are read from the plugin's `env` file on each call.
            // The single-argument overload passes null as the target platform. Exceptions from
            // loading or lookup reach the caller.
            var cmc = CommonConfigUtility.LoadCommonConfigOrDefault();
            return cmc.GetDownloadInfoConfig(SourcePackage, SourcePlatform, targetPackage, targetPlatform);
        }

        /// <summary>
        /// 尝试加载通用配置
        /// </summary>
        /// <returns></returns>
        public static PackagePlatformConfigItem_DownloadInfo TryGetDownloadInfoConfig(string targetPackage)
        {
            return TryGetDownloadInfoConfig(targetPackage, null);
        }

        /// <summary>
        /// 尝试加载通用配置
        /// </summary>
        /// <returns></returns>
        public static PackagePlatformConfigItem_DownloadInfo TryGetDownloadInfoConfig(string targetPackage, string targetPlatform)
        {
            // Turns any exception from the lookup into a null result.
            try
            {
                return GetDownloadInfoConfig(targetPackage, targetPlatform);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Returns the last folder name of the plugin directory, so each plugin gets its own
        /// category.
        /// </summary>
        private static string GetLogCategory()
        {
            return Path.GetFileName(CurrentPluginDirectory);
        }

        /// <summary>
        /// 是否启用日志
        /// </summary>
        public static bool EnabledLog { get; set; }

        /// <summary>
        /// 调试日志（空日志，不启用）
        /// </summary>
        public static void Debug(string message, [CallerMemberName] string source = null)
        {
        }

        /// <summary>
        /// 信息日志（空日志，不启用）
        /// </summary>
        public static void Info(string message, [CallerMemberName] string source = null)
        {
        }

        /// <summary>
        /// 警告日志（空日志，不启用）
        /// </summary>
        public static void Warning(string message, [CallerMemberName] string source = null)
        {
        }

        /// <summary>
        /// 错误日志（空日志，不启用）
        /// </summary>
        public static void Error(string message, [CallerMemberName] string source = null)
        {
        }
    }
}
