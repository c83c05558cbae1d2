namespace NotifyCommon
{
    /// <summary>
    /// 通知操作结果
    /// </summary>
    public enum NotifyResult
    {
        /// <summary>
        /// 未知
        /// </summary>
        None = 0,

        /// <summary>
        /// 只针对本产品，长时间不再显示
        /// </summary>
        DontShowAgain_OnlyThisProduct = 1,

        /// <summary>
        /// 所有产品都不再显示
        /// </summary>
        DontShowAgain_AllProducts = 2,
    }
}
