namespace NotifyCommon
{
    /// <summary>
    /// AB测试角色项
    /// </summary>
    public class PluginABTestRoleItem
    {
        /// <summary>
        /// 角色名称
        /// </summary>
        public string Role { get; set; }

        /// <summary>
        /// 权重
        /// </summary>
        public int Weight { get; set; }
    }
}
