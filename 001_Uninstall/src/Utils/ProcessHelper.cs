/*
 * Starts processes without a visible window and reports only whether starting worked.
 * TryExecuteCommand and TryExecuteFile both route to TryExecute, with the command form wrapping
 * the text in cmd /c. TryRun calls Process.Start directly without these settings. A true result
 * reflects only that no exception was thrown, never the child's exit code.
 */
using System.Diagnostics;
namespace Uninstall.Utils
{
    /// <summary>
    /// 进程的帮助类。
    /// </summary>
    public static class ProcessHelper
    {
        #region 命令行和文件

        /// <summary>
        /// 尝试执行指定的命令。
        /// </summary>
        /// <param name="arguments">命令行参数。</param>
        /// <param name="workingDirectory">工作路径。</param>
        /// <param name="waitForExit">是否等待退出。</param>
        /// <returns>返回执行是否成功。</returns>
        public static bool TryExecuteCommand(string arguments, string workingDirectory = null, bool waitForExit = false)
        {
            //使用cmd /c启动进程，好处是在命令执行完成后自动退出，而进程不会一直挂着
            return TryExecute("cmd.exe", $"/c {arguments} & exit", workingDirectory, waitForExit);
        }

        /// <summary>
        /// 尝试运行指定的可执行文件。
        /// </summary>
        /// <param name="fileName">文件路径。</param>
        /// <param name="arguments">命令行参数。</param>
        /// <param name="waitForExit">是否等待退出。</param>
        /// <returns>返回执行是否成功。</returns>
        public static bool TryExecuteFile(string fileName, string arguments, string workingDirectory = null, bool waitForExit = false)
        {
            // Unlike TryExecuteCommand, no cmd wrapper is added, so shell syntax such as & or > is
            // not interpreted.
            return TryExecute(fileName, arguments, workingDirectory, waitForExit);
        }

        /// <summary>
        /// 尝试执行指定的可执行文件。
        /// </summary>
        /// <param name="fileName">文件路径。</param>
        /// <param name="arguments">命令行参数。</param>
        /// <param name="waitForExit">是否等待退出。</param>
        /// <returns>返回执行是否成功。</returns>
        public static bool TryExecute(string fileName, string arguments = null, string workingDirectory = null, bool waitForExit = false)
        {
            try
            {
                using (var actionProcess = new Process())
                {
                    actionProcess.StartInfo.FileName = fileName;
                    // A null value leaves the defaults in place, which means the current working
                    // directory and no arguments.
                    if (workingDirectory != null)
                    {
                        actionProcess.StartInfo.WorkingDirectory = workingDirectory;
                    }
                    if (arguments != null)
                    {
                        actionProcess.StartInfo.Arguments = arguments;
                    }
                    // CreateNoWindow takes effect only because UseShellExecute is false, which
                    // output redirection also requires.
                    actionProcess.StartInfo.CreateNoWindow = true; //不创建新窗口
                    actionProcess.StartInfo.UseShellExecute = false; //使用独立的进程
                    actionProcess.StartInfo.Verb = "runas";
                    actionProcess.StartInfo.RedirectStandardError = true;
                    actionProcess.StartInfo.RedirectStandardOutput = true;
                    actionProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden; //隐藏窗口
                    // Start throws when the file cannot be found or launched, and this is where
                    // most false results come from.
                    actionProcess.Start();
                    // Without waiting, the using block disposes the Process object right after
                    // Start; disposing releases the handle only and leaves the child running.
                    if (waitForExit)
                    {
                        //读走重定向的输出，否则输出写满管道后子进程会阻塞，等待永不结束
                        actionProcess.BeginOutputReadLine();
                        actionProcess.BeginErrorReadLine();
                        actionProcess.WaitForExit();
                    }
                }
                // True means the process started and, when waiting, that it exited; its exit code
                // is not read.
                return true;
            }
            catch { return false; }
        }
        #endregion

        #region 无参数和参数的方式

        /// <summary>
        /// 尝试运行指定的可执行文件。
        /// </summary>
        /// <param name="fileName">文件路径。</param>
        /// <param name="waitForExit">是否等待退出。</param>
        /// <returns>返回运行是否成功。</returns>
        public static bool TryRun(string fileName, string arguments = null, bool waitForExit = false)
        {
            try
            {
                // No window, redirection or working-directory settings are applied here, unlike
                // TryExecute.
                using (var process = Process.Start(fileName, arguments))
                {
                    if (waitForExit)
                    {
                        process.WaitForExit();
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }
}
