/*
 * Provides a base user control for notification content that can find its hosting window and
 * expose a `NotifyResult`, which subclasses set.
 */
using System.Windows;
using System.Windows.Controls;

namespace NotifyCommon
{
    /// <summary>
    /// 表示帮助用户操作的 System.Windows.Controls.UserControl。
    /// </summary>
    public class NotifyUserControl : UserControl
    {
        /// <summary>
        /// 获取窗体
        /// </summary>
        public Window NotifyWindow
        {
            // Walks the logical `Parent` chain, not the visual tree. It returns null when no
            // ancestor is a `Window`, or when a parent is not a `FrameworkElement`.
            get
            {
                FrameworkElement parentWindow = this.Parent as FrameworkElement;
                while (parentWindow != null)
                {
                    if (parentWindow is Window window)
                    {
                        return window;
                    }
                    parentWindow = parentWindow.Parent as FrameworkElement;
                }
                return null;
            }
        }

        /// <summary>
        /// 通知操作结果
        /// </summary>
        public virtual NotifyResult NotifyResult { get; protected set; }
    }
}
