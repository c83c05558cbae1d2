/*
 * Removes the product in three steps: a quiet, no-restart Windows Installer uninstall by the
 * context's product code, then the desktop and Start menu shortcuts, then whatever is left of the
 * install directory.
 */
using System.IO;
using Uninstall.Configs;
using Uninstall.Utils;
using Uninstall.ViewModels;

namespace Uninstall.UninstallActions
{
    /// <summary>
    /// 卸载产品：Windows Installer 卸载，然后删除快捷方式和安装目录中剩下的文件。
    /// </summary>
    public static class Uninstaller
    {
        public static void Unstall(UninstallContext context)
        {
            ProcessHelper.TryExecute("msiexec", $"/x {context.ProductCode} /quiet /norestart", null, true);

            ShortcutHelper.TryDeleteDesktopShortcut(AppInfo.Instance.ProductName);
            ShortcutHelper.TryDeleteStartMenuShortcut(AppInfo.Instance.ProductName, AppInfo.Instance.ProductName);

            var installLocation = context.ProductInfo?.InstallLocation;
            // Skipped when the context has no product info or location, or when the folder is
            // already gone.
            if (!string.IsNullOrEmpty(installLocation) && Directory.Exists(installLocation))
            {
                FileHelper.TryDeleteDirectory(installLocation, true);
            }
        }
    }
}
