/*
 * Stores environment entries with case-insensitive keys and offers typed reads of their values.
 */
using System;
using System.Collections.Generic;

namespace NotifyCommon
{
    public class PluginEnvironmentDictionary : Dictionary<string, string>
    {
        public PluginEnvironmentDictionary()
            : base(StringComparer.OrdinalIgnoreCase)
        {

        }

        /// <summary>
        /// A missing key throws `KeyNotFoundException`. For enums, numeric text such as "2" is
        /// converted even if undefined, while other text is parsed by name.
        /// </summary>
        public T GetValue<T>(string key)
        {
            var value = this[key];
            var t = typeof(T);
            if (t.IsEnum)
            {
                if (int.TryParse(value, out var i))
                {
                    return (T)Enum.ToObject(t, i);
                }
                return (T)Enum.Parse(t, value);
            }
            return (T)Convert.ChangeType(value, t);
        }
    }
}
