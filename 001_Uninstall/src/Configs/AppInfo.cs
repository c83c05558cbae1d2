using Microsoft.Win32;
using System.Reflection;

namespace Uninstall.Configs
{
    /// <summary>
    /// 产品信息：名称、版本与注册表位置。
    /// </summary>
    public class AppInfo
    {
        public static AppInfo Instance { get; } = new AppInfo();

        /// <summary>
        /// 要卸载的产品代码。
        /// </summary>
        public string ProductCode { get; set; }

        /// <summary>
        /// 产品名称，与 FileHelper 的应用程序名相同。
        /// </summary>
        public string ProductName { get; set; } = "ExampleArchiver";

        /// <summary>
        /// 产品版本，即本卸载程序的版本。
        /// </summary>
        public string ProductVersion { get; set; } = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

        /// <summary>
        /// 产品主程序的文件名。
        /// </summary>
        public string AppExeName { get; set; } = "ExampleArchiver.exe";

        /// <summary>
        /// 安装目录中卸载程序的文件名。
        /// </summary>
        public string UninstallFileName { get; set; } = "Uninstall.exe";

        /// <summary>
        /// 卸载信息所在的注册表根。
        /// </summary>
        public RegistryHive RegistryHive { get; set; } = RegistryHive.LocalMachine;

        /// <summary>
        /// 卸载信息所在的注册表视图。
        /// </summary>
        public RegistryView RegistryView { get; set; } = RegistryView.Default;
    }
}
