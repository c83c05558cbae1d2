/*
 * Keeps a claimed count across runs in a JSON file under local application data, in a folder named
 * after the product. The single instance is loaded on first use, and every assignment to
 * ClaimedCount writes the whole object back at once.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace Uninstall.Configs
{
    /// <summary>
    /// 跨运行保存的卸载程序数据，保存在用户本地数据目录的 JSON 文件中。
    /// </summary>
    public class TempConfig
    {
        private static readonly Lazy<TempConfig> s_instance = new Lazy<TempConfig>(Load);

        public static TempConfig Instance => s_instance.Value;

        private static string ConfigPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppInfo.Instance.ProductName, "Uninstall", "TempConfig.json");

        /// <summary>
        /// The JSON name sits on the private field, so deserialising fills the field directly and
        /// does not call Save.
        /// </summary>
        [JsonProperty("ClaimedCount")]
        private int _claimedCount;

        /// <summary>
        /// 已领取优惠的人数，每次设置都会保存。
        /// </summary>
        [JsonIgnore]
        public int ClaimedCount
        {
            get => _claimedCount;
            set
            {
                _claimedCount = value;
                Save();
            }
        }

        private static TempConfig Load()
        {
            try
            {
                if (File.Exists(ConfigPath))
                    return JsonConvert.DeserializeObject<TempConfig>(File.ReadAllText(ConfigPath)) ?? new TempConfig();
            }
            catch { }
            return new TempConfig();
        }

        private void Save()
        {
            try
            {
                // The product folder is created first. Any write failure is swallowed, so the
                // count then lasts only for this run.
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
                File.WriteAllText(ConfigPath, JsonConvert.SerializeObject(this));
            }
            catch { }
        }
    }
}
