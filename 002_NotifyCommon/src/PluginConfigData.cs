/*
 * Holds a plugin's remote config: A/B test definitions and a free-form custom payload that
 * GetCustom converts to the caller's type.
 */
using Newtonsoft.Json;

namespace NotifyCommon
{
    /// <summary>
    /// 插件配置数据
    /// </summary>
    public class PluginConfigData
    {
        /// <summary>
        /// AB测试配置
        /// </summary>
        public PluginABTestItem[] ABTestConfig { get; set; }

        /// <summary>
        /// 用户自定义数据
        /// </summary>
        public object Custom { get; set; }

        /// <summary>
        /// 获取用户自定义数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T GetCustom<T>()
        {
            if (this.Custom == null)
                return default;

            // Custom holds whatever Json.NET produced for an untyped field, so it is serialized
            // back to JSON text and read again as T.
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(this.Custom));
        }
    }
}
