/*
 * Reads and writes keys under a chosen registry hive and view. GetProductInfo looks up a product's
 * entry under the Uninstall key and copies its install location. TrySetValue creates a key and
 * writes a set of values, reporting failure as false instead of throwing.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using Uninstall.Models;

namespace Uninstall.Utils
{
    /// <summary>
    /// 注册表的帮助类。
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// 读取产品在 ...\Uninstall\{productCode} 下的信息；该项不存在时返回 null。
        /// </summary>
        public static ProductInfo GetProductInfo(string productCode, RegistryHive hive, RegistryView view)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
            using (var key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + productCode))
            {
                if (key == null)
                    return null;

                return new ProductInfo
                {
                    InstallLocation = key.GetValue("InstallLocation") as string,
                };
            }
        }

        /// <summary>
        /// 创建指定的项并写入各个值。
        /// </summary>
        /// <returns>返回写入是否成功。</returns>
        public static bool TrySetValue(string subKey, Dictionary<string, object> values, RegistryHive hive, RegistryView view)
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
                using (var key = baseKey.CreateSubKey(subKey))
                {
                    // Values are written in dictionary order. If one fails, the earlier ones stay
                    // written and the method returns false.
                    foreach (var value in values)
                    {
                        key.SetValue(value.Key, value.Value);
                    }
                }
                return true;
            }
            catch { return false; }
        }
    }
}
