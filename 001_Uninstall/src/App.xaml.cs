/*
 * Runs the uninstaller in one of two modes, chosen from the command line at startup. With the
 * set-uninstallpath flag, it finds the product's install location in the registry, writes a
 * productCode file there, and points the Windows Uninstall registry entry at this exe with
 * --uninstall. It then shuts down without showing a window. Otherwise it sets up the three-page
 * uninstall flow on the shared UninstallProgressVm. It takes ProductCode from --uninstall or from
 * that productCode file, and registers the uninstall actions. On exit, the exe-directory cleanup
 * runs.
 */
using CamoryUI;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Uninstall.Configs;
using Uninstall.Models;
using Uninstall.Pages;
using Uninstall.UninstallActions;
using Uninstall.Utils;
using Uninstall.ViewModels;

namespace Uninstall
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // This mode is used only when the arguments parse and set-uninstallpath is on. Every
            // path through it ends in Shutdown, so no page is ever registered.
            if (CommandArgs.TryParseFrom(e.Args) && CommandArgs.Value.SetUninstallpath)
            {
                try
                {
                    AppInfo.Instance.ProductCode = CommandArgs.Value.ProductCode;
                    var productInfo = RegistryHelper.GetProductInfo(CommandArgs.Value.ProductCode, AppInfo.Instance.RegistryHive, AppInfo.Instance.RegistryView);
                    var installLocation = productInfo.InstallLocation;
                    // Without an install location there is nowhere to write the productCode file
                    // or to point the uninstall command, so the app stops.
                    if (string.IsNullOrEmpty(installLocation))
                    {
                        Shutdown();
                        return;
                    }
                    // This file is what a later run started with only --app-location reads back to
                    // recover the code (see the else branch below).
                    File.WriteAllText(Path.Combine(installLocation, "productCode"), CommandArgs.Value.ProductCode);
                    // Both values hold the same command: the quoted path of UninstallFileName
                    // inside the install folder, then --uninstall and the code. The quotes keep a
                    // path with spaces as one argument.
                    var parameters = new Dictionary<string, object>
            {
                { "UninstallPath", $"\"{Path.Combine(installLocation, AppInfo.Instance.UninstallFileName)}\" --uninstall {CommandArgs.Value.ProductCode}" },
                { "UninstallString", $"\"{Path.Combine(installLocation, AppInfo.Instance.UninstallFileName)}\" --uninstall {CommandArgs.Value.ProductCode}" }
            };

                    // The key name is ProductName and ProductVersion joined by a space, under the
                    // per-machine Uninstall list of the hive and view given by AppInfo.
                    RegistryHelper.TrySetValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + $"{AppInfo.Instance.ProductName} {AppInfo.Instance.ProductVersion}",
                        parameters, AppInfo.Instance.RegistryHive, AppInfo.Instance.RegistryView);
                }
                catch { }
                // This is reached after success and after any swallowed exception alike.
                Shutdown();
                return;
            }
            else
            {
                // The gift button of the confirmation page shows for role B; set before the pages are made.
                UninstallProgressVm.Instance.IsRoleB = FileHelper.IsRoleDejude();
                // Pages are registered in display order: confirmation, uninstall, then completed.
                UninstallProgressVm.Instance.RegisterPage(
                UninstallPageItem.Create<UninstallConfirmationPage>(false, false),
                UninstallPageItem.Create<UninstallPage>(true, false),
                UninstallPageItem.Create<UninstallCompletedPage>(false, false));

                // TryParse is true only when --uninstall carries a non-empty product code.
                if (UninstallCommand.TryParse(e.Args))  //直接卸载
                {
                    AppInfo.Instance.ProductCode = UninstallCommand.Value.UnstallProcuctCode;
                }
                else
                {
                    // Value can still be set when TryParse returned false, for example when only
                    // --app-location was given. The code then comes from the productCode file that
                    // registration mode wrote.
                    if (UninstallCommand.Value != null)
                    {
                        var productCodePath = Path.Combine(UninstallCommand.Value.AppLocation, "productCode");
                        if (File.Exists(productCodePath))
                        {
                            AppInfo.Instance.ProductCode = File.ReadAllText(productCodePath);
                        }
                    }
                }
                // Registered last, once ProductCode has been settled from the arguments or the
                // productCode file.
                UninstallProgressVm.Instance.RegisterUninstallActions(
                    ProcessKiller.Kill,
                    Uninstaller.Unstall
                    );
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            // Runs after the WPF app ends; Program.Main makes the same call when App was never
            // created.
            ExeHelper.TryDeleteCurrentExeDirectory();
        }
    }
}
