/*
 * Describes one A/B test: its role weights, its version and the roles that stay fixed once
 * assigned.
 */
using System;
using System.Linq;

namespace NotifyCommon
{
    /// <summary>
    /// AB测试配置项
    /// </summary>
    public class PluginABTestItem
    {
        /// <summary>
        /// AB测试名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 锁定的角色（逗号分隔）
        /// </summary>
        public string LockedRoless { get; set; }

        /// <summary>
        /// 版本
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// 角色项
        /// </summary>
        public PluginABTestRoleItem[] RoleItems { get; set; }

        /// <summary>
        /// 是否为锁定的角色
        /// </summary>
        /// <param name="role">角色名称</param>
        /// <returns></returns>
        public bool IsLockedRole(string role)
        {
            try
            {
                // A blank locked list or a blank role means not locked.
                if (string.IsNullOrWhiteSpace(LockedRoless) || string.IsNullOrWhiteSpace(role))
                    return false;

                // Entries are split on commas, trimmed and compared without regard to case: the
                // list 'B, C' with role 'c' gives true.
                return LockedRoless.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => p.Trim())
                    .Any(p => string.Equals(p, role, StringComparison.OrdinalIgnoreCase));
            }
            catch { }
            return false;
        }
    }
}
