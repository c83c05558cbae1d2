/*
 * Holds the plugin env file's entries with case-insensitive keys and converts values to typed
 * results.
 */
using System;
using System.Collections.Generic;

namespace NotifyCommon
{
    /// <summary>
    /// 插件环境变量字典（该字典没有线程安全保证）
    /// </summary>
    public class PluginEnvironmentDictionary : Dictionary<string, string>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public PluginEnvironmentDictionary():base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// 获取环境变量值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns>返回环境变量值</returns>
        public T GetValue<T>(string key)
        {
            // A missing key throws KeyNotFoundException.
            string value = this[key];
            Type type = typeof(T);

            if (type.IsEnum)
            {
                // Enums accept a number, so '2' maps to the member with value 2, or a member name;
                // other types go through Convert.ChangeType.
                if (int.TryParse(value, out var num))
                    return (T)Enum.ToObject(type, num);
                return (T)Enum.Parse(type, value);
            }

            return (T)Convert.ChangeType(value, type);
        }
    }
}
