namespace NotifyCommon
{
    /// <summary>
    /// 通知处理器
    /// </summary>
    public interface INotifyHandler
    {
        /// <summary>
        /// 创建控件
        /// </summary>
        /// <returns></returns>
        NotifyUserControl CreateControl();
        
        /// <summary>
        /// 显示
        /// </summary>
        /// <returns></returns>
        bool CanOpen();
    }

    /// <summary>
    /// 通知处理器V2
    /// </summary>
    public interface INotifyHandlerV2 : INotifyHandler
    {
        /// <summary>
        /// 类型
        /// </summary>
        string NotifyType { get; }
    }
}
