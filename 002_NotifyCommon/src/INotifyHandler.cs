/*
 * Contract for a notification source: it reports whether it may open and creates its
 * NotifyUserControl.
 */
using System.Windows;
using System.Windows.Controls;

namespace NotifyCommon
{
    /// <summary>
    /// 通知源处理器
    /// </summary>
    public interface INotifyHandler
    {
        /// <summary>
        /// 是否可以打开
        /// </summary>
        /// <returns></returns>
        bool CanOpen();

        /// <summary>
        /// 创建通知的用户控件
        /// </summary>
        /// <returns></returns>
        NotifyUserControl CreateControl();
    }

    /// <summary>
    /// Adds a NotifyType string on top of the base handler contract.
    /// </summary>
    public interface INotifyHandlerV2 : INotifyHandler
    {

        string NotifyType { get; }
    }
}
