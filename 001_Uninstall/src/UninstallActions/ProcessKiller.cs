/*
 * Ends each running process named as the product's executable without its extension, waiting up to
 * five seconds for each to exit.
 */
using System.Diagnostics;
using System.IO;
using Uninstall.Configs;
using Uninstall.ViewModels;

namespace Uninstall.UninstallActions
{
    /// <summary>
    /// 结束正在运行的产品进程。
    /// </summary>
    public static class ProcessKiller
    {
        public static void Kill(UninstallContext context)
        {
            foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(AppInfo.Instance.AppExeName)))
            {
                // An error on one process is ignored so the rest are still ended, and each handle
                // is disposed regardless.
                try
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
                catch { }
                finally
                {
                    process.Dispose();
                }
            }
        }
    }
}
