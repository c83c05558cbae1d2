/*
 * Loads one plugin's remote configuration at most once a day and assigns its A/B test roles. Init
 * sets the active config name. On the first call of the day it compares the server's version
 * number with the local one and downloads and saves the config only when the local copy is missing
 * or older; otherwise it reads the local copy. InitABTest then gives each test a weighted random
 * role and saves it per test, so the role stays stable until the test's version rises. All state
 * is static and holds one config at a time: s_name, s_data and the role map are replaced on each
 * Init.
 */
using Netpower.Common.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace NotifyCommon
{
    /// <summary>
    /// 插件配置实用类
    /// </summary>
    public static class PluginConfigUtility
    {
        #region 文件路径相关
        /// <summary>
        /// 服务目录
        /// </summary>
        public static string ServiceDir
        {
            get
            {
                // Same folder as NotifyContext.NotifyDir; it is created on every read.
                var serviceDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "pc_update_notify");
                Directory.CreateDirectory(serviceDir);
                return serviceDir;
            }
        }

        /// <summary>
        /// 配置目录
        /// </summary>
        public static string ConfigDir 
        {
            get 
            {
                // The local config, version, download-date and A/B files all live here.
                var configDir = Path.Combine(ServiceDir, "PluginConfigs");

                Directory.CreateDirectory(configDir);

                return configDir;
            }
        }

        /// <summary>
        /// 获取当前插件的本地配置路径
        /// </summary>
        /// <returns></returns>
        private static string GetConfigPath()
        {
            // Local files are named by s_name, so they follow the config set by the last Init:
            // name foo uses foo_config.json, foo_version and foo_last_downloaded.
            return Path.Combine(ConfigDir, s_name + "_config.json");
        }

        /// <summary>
        /// 获取当前插件的本地配置版本的路径
        /// </summary>
        /// <returns></returns>
        private static string GetVersionPath()
        {
            return Path.Combine(ConfigDir, s_name + "_version");
        }

        /// <summary>
        /// 获取当前插件的配置下载时间路径
        /// </summary>
        /// <returns></returns>
        private static string GetDownloadedTimePath()
        {
            return Path.Combine(ConfigDir, s_name + "_last_downloaded");
        }

        /// <summary>
        /// 获取当前插件的配置相对路径
        /// </summary>
        /// <returns></returns>
        private static string GetConfigServerPath(string name = null)
        {
            // Server paths mirror the local names under PluginConfigs/; an explicit name overrides
            // the active one.
            return "PluginConfigs/" + (name ?? s_name) + "_config.json";
        }

        /// <summary>
        /// 获取当前插件的配置版本的相对路径
        /// </summary>
        /// <returns></returns>
        private static string GetVersionServerPath(string name = null)
        {
            return "PluginConfigs/" + (name ?? s_name) + "_version";
        }

        /// <summary>
        /// 是否已经下载
        /// </summary>
        /// <returns></returns>
        private static bool IsDownloadedToday()
        {
            try
            {
                // Compares the local calendar date as yyyyMMdd text, so the check resets at local
                // midnight; any read failure counts as not downloaded.
                var today = DateTime.Now.Date.ToString("yyyyMMdd");//20220817
                var downloadedTimePath = GetDownloadedTimePath();
                if (!File.Exists(downloadedTimePath))
                    return false;

                if (File.ReadAllText(downloadedTimePath) != today)
                    return false;

                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// 记录下载时间
        /// </summary>
        private static void RecordDownloadedToday()
        {
            try
            {
                var today = DateTime.Now.Date.ToString("yyyyMMdd");//20220817
                var downloadedTimePath = GetDownloadedTimePath();

                // A failed write is ignored, so the server is contacted again on the next Init.
                File.WriteAllText(downloadedTimePath, today);
            }
            catch { }
        }

        /// <summary>
        /// 移除下载时间
        /// </summary>
        public static void RemoveDownloadedToday()
        {
            try
            {
                var downloadedTimePath = GetDownloadedTimePath();

                // Deleting the marker makes the next Init ask the server for the version again on
                // the same day.
                File.Delete(downloadedTimePath);
            }
            catch { }
        }

        #endregion

        #region 本地读取与保存

        /// <summary>
        /// 保存配置信息到本地
        /// </summary>
        /// <param name="version">配置的版本号</param>
        /// <param name="data">插件配置类</param>
        public static void SaveConfigToLocal(int version, PluginConfigData data)
        {
            // A null config, such as the result of a 404 from the server, leaves the local files
            // unchanged.
            if (data == null) 
            {
                return;
            }

            var configPath = GetConfigPath();
            var versionPath = GetVersionPath();

            // The config is written before its version, so if the config write throws, the stored
            // version stays old and the next check downloads again.
            var configJson = JsonConvert.SerializeObject(data);
            File.WriteAllText(configPath, configJson);

            File.WriteAllText(versionPath, version.ToString());
        }

        /// <summary>
        /// 加载本地的配置
        /// </summary>
        /// <returns>返回插件配置</returns>
        public static PluginConfigData LoadConfigFromLocal()
        {
            var path = GetConfigPath();
            if (File.Exists(path))
            {
                return JsonConvert.DeserializeObject<PluginConfigData>(File.ReadAllText(path));
            }

            return null;
        }

        /// <summary>
        /// 加载本地配置版本号
        /// </summary>
        /// <returns></returns>
        public static int LoadVersionFromLocal()
        {
            var path = GetVersionPath();
            if (File.Exists(path))
            {
                // The version file holds a bare JSON number such as 3. With no file the version is
                // 0, so any positive server version triggers a download.
                return JsonConvert.DeserializeObject<int>(File.ReadAllText(path));
            }
            return 0;
        }

        #endregion

        #region 服务器读取
        /// <summary>
        /// 是否开发者模式
        /// </summary>
        /// <returns></returns>
        private static bool IsDevMode()
        {
            try
            {             
                // A marker file under the helper's core folder switches downloads to the dev path
                // prefix.
                return File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "pc_update_helper", "pc_update_core", "DevMode"));
            }
            catch { }
            return false;
        }

        /// <summary>
        /// 获取
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static string GetDownloadUrl(string name)
        {
            // The two modes differ only in the path prefix placed before the name.
            if (IsDevMode())
                return "https://sem.config-service.example/pull/record/getAliDownloadInfo?bucketName=windows-inner&filePath=pc-service-dev/" + name;

            return "https://sem.config-service.example/pull/record/getAliDownloadInfo?bucketName=windows-inner&filePath=pc-service/" + name;
        }

        /// <summary>
        /// 从服务器下载json对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        private static T DownloadJsonObject<T>(string name)
        {
            var url = GetDownloadUrl(name);
            var http = HttpClientFactory.Instance.Get();

            // Two steps: the first response is JSON whose data field holds the real file URL,
            // which is then fetched and deserialized to T. Both requests block the calling thread.
            var response = http.GetAsync(url).Result;
            // A 404 yields default, which is null for the config and 0 for the version; any other
            // status is parsed as the first step's payload.
            if (response.StatusCode == HttpStatusCode.NotFound)
                return default;

            var content = response.Content.ReadAsStringAsync().Result;
            var realUrl = JObject.Parse(content).SelectToken("data")?.Value<string>();
            var result = http.GetStringAsync(realUrl).Result;
            return JsonConvert.DeserializeObject<T>(result);
        }

        /// <summary>
        /// 从服务器加载插件配置
        /// </summary>
        /// <returns></returns>
        public static PluginConfigData LoadConfigFromServer()
        {
            return DownloadJsonObject<PluginConfigData>(GetConfigServerPath());
        }

        /// <summary>
        /// 从服务器加载插件配置版本
        /// </summary>
        /// <returns></returns>
        public static int LoadVersionFromServer()
        {
            return DownloadJsonObject<int>(GetVersionServerPath());
        }

        #endregion

        #region 获取配置
        /// <summary>
        /// 获取插件自定义数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>返回自定义数据，如果数据不存在则返回新的实例</returns>
        public static T GetCustomDataOrDefault<T>()
        {
            // Returns default when Init has not loaded a config, the config has no custom data, or
            // conversion to T throws.
            if (s_data == null)
                return default;

            if (s_data.Custom == null)
                return default;

            try
            {
                return s_data.GetCustom<T>();
            }
            catch{}
            return default;
        }
        #endregion

        #region AB test

        /// <summary>
        /// Maps each A/B test name of the active config to its role info; InitABTest fills it, and
        /// GetRole, IsRole and GetRoles read it.
        /// </summary>
        private static readonly Dictionary<string, PluginABTestRoleInfo> s_r_roleInfos = new Dictionary<string, PluginABTestRoleInfo>();

        /// <summary>
        /// 获取AB测试角色文件路径
        /// </summary>
        /// <param name="abName">AB测试名</param>
        /// <returns>返回角色文件路径</returns>
        private static string GetABTestPath(string abName)
        {
            // The path is ConfigDir/ABTest/<config name>/<test name>; the folder is created so the
            // caller can write to it straight away.
            var path = Path.Combine(ConfigDir, "ABTest", s_name, abName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        /// <summary>
        /// 从本地获取AB测试角色信息
        /// </summary>
        /// <param name="abName">AB测试名</param>
        /// <returns>返回角色信息</returns>
        private static PluginABTestRoleInfo GetABTestRoleInfoFromLocal(string abName)
        {
            var path = GetABTestPath(abName);
            if (!File.Exists(path))
                return null;

            return JsonConvert.DeserializeObject<PluginABTestRoleInfo>(File.ReadAllText(path));
        }

        /// <summary>
        /// 设置AB测试角色信息到本地
        /// </summary>
        /// <param name="abName">AB测试名</param>
        /// <param name="roleInfo">角色信息</param>
        private static void SetABTestRoleInfoToLocal(string abName, PluginABTestRoleInfo roleInfo)
        {
            var path = GetABTestPath(abName);
            var json = JsonConvert.SerializeObject(roleInfo);
            File.WriteAllText(path, json);
        }

        /// <summary>
        /// 初始化AB测试
        /// </summary>
        private static void InitABTest()
        {
            // Each run rebuilds the map from the current config's tests; a config without tests
            // leaves it empty.
            s_r_roleInfos.Clear();
            if (s_data == null ||
                s_data.ABTestConfig == null ||
                s_data.ABTestConfig.Length == 0)
            {
                return;
            }

            var random = new Random();

            foreach (var item in s_data.ABTestConfig)
            {
                // The try is per item, so a bad entry or file is skipped without stopping the
                // other tests.
                try
                {
                    PluginABTestRoleInfo roleInfo = GetABTestRoleInfoFromLocal(item.Name);
                    // When the saved role is listed as locked, it is kept whatever the test's
                    // version: its file is left as it is and the role goes into the map.
                    if (roleInfo != null && item.IsLockedRole(roleInfo.Role))
                    {
                        s_r_roleInfos[item.Name] = roleInfo;
                        continue;
                    }

                    // A saved role is kept while its version is not below the test's version, so
                    // raising the test version reassigns every user.
                    if (roleInfo == null || roleInfo.Version < item.Version)
                    {
                        var totalWeight = item.RoleItems.Sum(p => p.Weight);

                        // Weighted pick: rd is uniform in 1..total, and each role's weight is
                        // subtracted until rd fits. With A=30 and B=70, rd 30 gives A, while rd 45
                        // drops to 15 after subtracting 30 and gives B; A has a 30% chance.
                        var rd = random.Next(1, totalWeight + 1);
                        foreach (var roleItem in item.RoleItems)
                        {
                            if (rd <= roleItem.Weight)
                            {
                                roleInfo = new PluginABTestRoleInfo()
                                {
                                    Role = roleItem.Role,
                                    Version = item.Version,
                                };
                                // The new role is saved so later runs reuse it instead of drawing
                                // again.
                                SetABTestRoleInfoToLocal(item.Name, roleInfo);
                                break;
                            }
                            else
                            {
                                rd -= roleItem.Weight;
                            }
                        }
                    }

                    s_r_roleInfos[item.Name] = roleInfo;

                    NotifyContext.Debug($"配置[{s_name}] ABTest [{item.Name}]={roleInfo.Role} & Version={roleInfo.Version}");
                }
                catch { }
            }
        }

        /// <summary>
        /// 获取角色名称
        /// </summary>
        /// <param name="abName">AB测试名称</param>
        public static string GetRole(string abName)
        {
            // A is the default for tests with no assigned role.
            string result = "A";
            if (s_r_roleInfos.TryGetValue(abName, out var roleInfo) && roleInfo != null)
            {
                result = roleInfo.Role;
            }
            return result;
        }

        /// <summary>
        /// 是否符合AB测试角色
        /// </summary>
        /// <param name="abName">AB测试名称</param>
        /// <param name="roleName">角色名称</param>
        public static bool IsRole(string abName, string roleName)
        {
            string result = "A";
            if (s_r_roleInfos.TryGetValue(abName, out var roleInfo) && roleInfo != null)
            {
                result = roleInfo.Role;
            }

            // Case-insensitive, so b matches B.
            return string.Equals(roleName, result, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 获取所有的角色
        /// </summary>
        /// <returns>返回字典，key为AB测试名称，value为角色名称</returns>
        public static IDictionary<string, string> GetRoles()
        {
            // Returns a new dictionary, a snapshot of the current assignments.
            return s_r_roleInfos.ToDictionary(k => k.Key, v => v.Value.Role);
        }

        #endregion

        #region 初始化

        /// <summary>
        /// 插件数据
        /// </summary>
        private static PluginConfigData s_data;
        /// <summary>
        /// 插件配置名称
        /// </summary>
        private static string s_name;

        /// <summary>
        /// 初始化插件配置
        /// </summary>
        /// <param name="name">插件配置名称</param>
        public static void Init(string name)
        {
            // The name is set first because every local and server path below depends on it.
            s_name = name;

            try
            {
                if (!IsDownloadedToday())
                {
                    // A network or parse failure skips to the local copy below without recording
                    // the date, so the next call retries; with no local copy Init throws and
                    // TryInit turns the failure into false.
                    var version = LoadVersionFromServer();
                    var verisonLocal = LoadVersionFromLocal();

                    NotifyContext.Debug($"配置[{name}] 本地版本{verisonLocal} 服务器版本{version}");

                    // Downloads when there is no local config or the local version is older, e.g.
                    // local 2 and server 3; a 404 version of 0 never beats a local copy.
                    if (LoadConfigFromLocal() == null ||
                        verisonLocal < version)
                    {
                        NotifyContext.Debug($"配置[{name}]从服务器下载");

                        // 读取并保存
                        s_data = LoadConfigFromServer();
                        // Saved with the server version, so the next check compares against it.
                        SaveConfigToLocal(version, s_data);

                        // Roles are assigned from the fresh config and the method returns, skipping
                        // the local read below.
                        InitABTest();

                        RecordDownloadedToday();
                        return;
                    }
                    else
                    {
                        // The local copy is current: mark today as checked and fall through to read
                        // it.
                        RecordDownloadedToday();
                    }
                }
            }
            catch (Exception) when (File.Exists(GetConfigPath())) { }

            NotifyContext.Debug($"配置[{name}]从本地读取");
            // Null when there is no local file, in which case InitABTest does nothing.
            s_data = LoadConfigFromLocal();
            InitABTest();
        }

        /// <summary>
        /// 尝试初始化插件配置
        /// </summary>
        /// <param name="name">插件配置名称</param>
        /// <returns>返回是否初始化成功</returns>
        public static bool TryInit(string name)
        {
            try
            {
                Init(name);
                return true;
            }
            catch { }
            return false;
        }

        #endregion
    }
}
