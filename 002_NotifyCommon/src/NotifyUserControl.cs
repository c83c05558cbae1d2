/*
 * Base control for notification content: it carries a result value and finds the window that hosts
 * it.
 */
using System.Windows;
using System.Windows.Controls;

namespace NotifyCommon
{
    /// <summary>
    /// 通知控件基类
    /// </summary>
    public class NotifyUserControl : UserControl
    {
        /// <summary>
        /// 通知结果
        /// </summary>
        public virtual NotifyResult NotifyResult { get; set; }

        /// <summary>
        /// 通知窗体
        /// </summary>
        public Window NotifyWindow
        {
            get 
            {
                // Walks the logical Parent chain up to the first Window. It returns null when the
                // control is not inside a window or when the chain reaches a parent that is not a
                // FrameworkElement.
                FrameworkElement parent = Parent as FrameworkElement; 
                while (parent != null)
                {
                    if (parent is Window window)
                        return window;

                    parent = parent.Parent as FrameworkElement;
                }
                return null;
            }
        }
    }
}
