/*
 * Wraps one page of the uninstall flow: Create<T> builds a new instance of the control type
 * together with two flags that cannot change afterwards, because all setters are private.
 * UninstallProgressVm uses IsUninstallProgressPage to pick the page shown while uninstalling, and
 * copies Top into its TopPage property when the item becomes current.
 */
using CamoryUI;
using System.Reflection.Emit;
using System.Windows.Controls;

namespace Uninstall.ViewModels
{
    /// <summary>
    /// 卸载流程的页面项。
    /// </summary>
    public class UninstallPageItem
    {
        /// <summary>
        /// 创建一个指定页面类型的页面项对象。
        /// </summary>
        /// <typeparam name="T">页面类型</typeparam>
        /// <param name="isUninstallProgressPage">当前页是否为卸载进度的页面。</param>
        /// <param name="top">当前页是否需要将页面位置置顶显示。</param>
        /// <returns></returns>
        public static UninstallPageItem Create<T>(bool isUninstallProgressPage = false, bool top = false) where T : Control, new()
        {
            // Each call creates a fresh control, so registering the same type twice gives two
            // distinct pages.
            var item = new UninstallPageItem
            {
                Page = new T(),
                IsUninstallProgressPage = isUninstallProgressPage,
                Top = top
            };
            return item;
        }
        /// <summary>
        /// 当前页面的对象。
        /// </summary>
        public Control Page { get; private set; }

        /// <summary>
        /// 当前页是否为卸载进度的页面。
        /// </summary>
        public bool IsUninstallProgressPage { get; private set; }

        /// <summary>
        /// 当前页是否需要将页面位置置顶显示。
        /// </summary>
        public bool Top { get; private set; }
    }
}
