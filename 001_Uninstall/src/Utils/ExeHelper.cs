/*
 * Removes the running executable's own folder and relaunches the executable from a temporary copy.
 * TryRunCurrentExeInTempPath copies the exe into a new folder under the temp path and starts that
 * copy with the original folder appended as --app-location. TryDeleteCurrentExeDirectory hands the
 * folder removal to a separate cmd process that retries for a while. Both methods swallow every
 * exception.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.IO;

namespace Uninstall.Utils
{
    /// <summary>
    /// 当前可执行文件的帮助类。
    /// </summary>
    public static class ExeHelper
    {
        #region 删除当前文件所在的文件夹

        /// <summary>
        /// 尝试删除当前可执行文件所在的文件夹，不管删除是否失败。
        /// 可执行文件所在的文件夹必须是可删除的；删除成功后，当前可执行文件所在的进程会被立即关闭。
        /// </summary>
        public static void TryDeleteCurrentExeDirectory()
        {
            try
            {
                var exePath = Assembly.GetExecutingAssembly().Location;
                var appPath = Directory.GetParent(exePath).FullName;
                // The command runs from the drive root so that the cmd process's own current
                // directory is not inside the folder it deletes.
                var logicalDrive = Directory.GetDirectoryRoot(appPath);
                // The cmd loop tries rmdir up to 20 times, leaving cmd on the first success and
                // otherwise waiting one second, which gives this process about 20 seconds to exit
                // and release its files.
                var commandLine = $"for /l %i in (1,1,20) do @(rmdir /s /q \"{appPath}\" && exit) & timeout /t 1 > nul";
                //执行命令，不等待进程退出
                ProcessHelper.TryExecuteCommand(commandLine, logicalDrive);
            }
            catch { }
        }

        #endregion


        #region 在临时目录运行副本

        /// <summary>
        /// 在临时目录中运行当前可执行文件的副本，并传递应用程序参数。
        /// </summary>
        public static bool TryRunCurrentExeInTempPath(string[] args)
        {
            try
            {
                var tempPath = Path.GetTempPath();
                var exePath = Assembly.GetExecutingAssembly().Location;
                var exeName = Path.GetFileName(exePath);
                // When the exe already runs from the temp path, nothing is copied and false is
                // returned, so a relaunched copy does not start yet another copy.
                if (!exePath.StartsWith(tempPath, StringComparison.OrdinalIgnoreCase))
                {
                    // A new GUID folder per run keeps copies from different runs apart while
                    // keeping the exe file name unchanged.
                    var newTempPath = Path.Combine(tempPath, Guid.NewGuid().ToString());
                    Directory.CreateDirectory(newTempPath);
                    newTempPath = Path.Combine(newTempPath, exeName);
                    File.Copy(exePath, newTempPath, true);
                    var nextArgs = args.ToList();
                    nextArgs.Add("--app-location");
                    nextArgs.Add(Directory.GetParent(exePath).FullName);
                    Process.Start(newTempPath, string.Join(" ", nextArgs.Select(p => $"\"{p}\"")));
                    return true;
                }
            }
            catch { }
            return false;
        }
        #endregion

    }
}
