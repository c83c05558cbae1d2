namespace NotifyCommon
{
    /// <summary>
    /// AB测试角色信息
    /// </summary>
    public class PluginABTestRoleInfo
    {
        /// <summary>
        /// 版本
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// 角色名称
        /// </summary>
        public string Role { get; set; }
    }
}
