/*
 * Runs parts of the Uninstall library on a Unix test host. The tests cover the current user's
 * registry hive, parsing the set-uninstallpath and uninstall command forms, ending the app's
 * process, and the msiexec-driven uninstall through a stub msiexec put first on PATH. They also
 * cover a child-process helper under heavy output, the uninstall price read from a served JSON
 * file, the role files that pick AB features, and the reason dialog's view model. AppInfo.Instance
 * is shared, and settings made by one test, such as RegistryHive and AppExeName, stay in place for
 * later ones.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Uninstall;
using Uninstall.Configs;
using Uninstall.Models;
using Uninstall.UninstallActions;
using Uninstall.Utils;
using Uninstall.ViewModels;
using Xunit;

namespace Client.Tests
{
    public class UninstallTests
    {
        /// <summary>
        /// Product entries are written and read under this key.
        /// </summary>
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        public UninstallTests()
        {
            Sandbox.Reset();
            // Mono keeps a registry of its own; the current user's needs no rights.
            AppInfo.Instance.RegistryHive = RegistryHive.CurrentUser;
        }

        [Fact]
        public void RegistryHelper_ReadsInstallLocationAndWritesUninstallEntry()
        {
            // A fresh upper-case GUID in braces keeps the key apart from any existing entry, so
            // the lookup first gives null.
            var productCode = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
            // The uninstall entry is named "<ProductName> <ProductVersion>".
            var entry = UninstallKey + $"{AppInfo.Instance.ProductName} {AppInfo.Instance.ProductVersion}";
            Assert.Null(RegistryHelper.GetProductInfo(productCode, AppInfo.Instance.RegistryHive, AppInfo.Instance.RegistryView));
            Assert.True(RegistryHelper.TrySetValue(UninstallKey + productCode, new Dictionary<string, object> { { "InstallLocation", "/opt/example" } },
                AppInfo.Instance.RegistryHive, AppInfo.Instance.RegistryView));
            try
            {
                Assert.Equal("/opt/example", RegistryHelper.GetProductInfo(productCode, AppInfo.Instance.RegistryHive, AppInfo.Instance.RegistryView).InstallLocation);

                var command = $"\"/opt/example/Uninstall.exe\" --uninstall {productCode}";
                Assert.True(RegistryHelper.TrySetValue(entry, new Dictionary<string, object> { { "UninstallPath", command }, { "UninstallString", command } },
                    AppInfo.Instance.RegistryHive, AppInfo.Instance.RegistryView));
                using (var key = Registry.CurrentUser.OpenSubKey(entry))
                {
                    Assert.Equal(command, key.GetValue("UninstallString"));
                    Assert.Equal(command, key.GetValue("UninstallPath"));
                }
            }
            finally
            {
                // With false, DeleteSubKeyTree does not throw when a key was never created, so
                // cleanup still runs after an early failure.
                Registry.CurrentUser.DeleteSubKeyTree(UninstallKey + productCode, false);
                Registry.CurrentUser.DeleteSubKeyTree(entry, false);
            }
        }

        [Fact]
        public void CommandLines_OfSetUninstallPathUninstallAndAppLocation()
        {
            // CommandArgs accepts the --set-uninstallpath form with --productCode, and GetArgs
            // rebuilds an argument string that keeps the flag.
            Assert.True(CommandArgs.TryParseFrom(new[] { "--set-uninstallpath", "--productCode", "{P1}", "--app-location", "/opt/app" }));
            Assert.True(CommandArgs.Value.SetUninstallpath);
            Assert.Equal("{P1}", CommandArgs.Value.ProductCode);
            Assert.Contains("--set-uninstallpath", CommandArgs.GetArgs());

            var uninstall = new[] { "--uninstall", "{P2}", "--app-location", "/opt/app" };
            // The --uninstall form fails CommandArgs but passes UninstallCommand, which takes the
            // product code that follows --uninstall.
            Assert.False(CommandArgs.TryParseFrom(uninstall));
            Assert.True(UninstallCommand.TryParse(uninstall));
            Assert.Equal("{P2}", UninstallCommand.Value.UnstallProcuctCode);

            var locationOnly = new[] { "--app-location", "/opt/app" };
            // With only --app-location, CommandArgs succeeds with SetUninstallpath false.
            // UninstallCommand returns false but still fills AppLocation.
            Assert.True(CommandArgs.TryParseFrom(locationOnly));
            Assert.False(CommandArgs.Value.SetUninstallpath);
            Assert.False(UninstallCommand.TryParse(locationOnly));
            Assert.Equal("/opt/app", UninstallCommand.Value.AppLocation);

            // Empty argument arrays fail both parsers.
            Assert.False(CommandArgs.TryParseFrom(new string[0]));
            Assert.False(UninstallCommand.TryParse(new string[0]));
        }

        [Fact]
        public void ProcessKiller_EndsRunningApp()
        {
            // A random name makes this test's process the only one with that name.
            var name = "kill" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var exe = Path.Combine(Sandbox.Root, name);
            Directory.CreateDirectory(Sandbox.Root);
            // A copy of /bin/sleep, made executable, runs 60 s under the random name.
            File.Copy("/bin/sleep", exe);
            Process.Start("chmod", $"+x {exe}").WaitForExit();
            // The process runs under the bare name, yet AppExeName carries ".exe", so the killer
            // has to match it without the extension.
            AppInfo.Instance.AppExeName = name + ".exe";
            using (var app = Process.Start(exe, "60"))
            {
                ProcessKiller.Kill(new UninstallContext());

                // The kill has to take effect within 5 s.
                Assert.True(app.WaitForExit(5000));
            }
        }

        [Fact]
        public void Uninstaller_RunsMsiexecThenRemovesShortcutsAndInstallFolder()
        {
            var root = Path.GetDirectoryName(typeof(UninstallTests).Assembly.Location);
            // The loop climbs parent folders until it finds Client.sln, to reach stubs/msiexec,
            // which is then put ahead of the rest of PATH.
            while (!File.Exists(Path.Combine(root, "Client.sln")))
                root = Path.GetDirectoryName(root);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(root, "stubs", "msiexec") + ":" + Environment.GetEnvironmentVariable("PATH"));
            var msiexecLog = Path.Combine(Sandbox.Root, "msiexec.log");
            Environment.SetEnvironmentVariable("MSIEXEC_LOG", msiexecLog);
            var desktop = Path.Combine(Sandbox.Root, "Desktop");
            // XDG_DESKTOP_DIR sends the desktop to the sandbox, where a product shortcut is
            // planted.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
            Sandbox.WriteFile(Path.Combine(desktop, AppInfo.Instance.ProductName + ".lnk"), "");
            var installLocation = Path.Combine(Sandbox.Root, "install");
            Sandbox.WriteFile(Path.Combine(installLocation, "bin", "app.dll"), "");
            Sandbox.WriteFile(Path.Combine(installLocation, "settings.ini"), "");

            Uninstaller.Unstall(new UninstallContext { ProductCode = "{P3}", ProductInfo = new ProductInfo { InstallLocation = installLocation } });

            // msiexec has to be called with "/x", the product code, "/quiet" and "/norestart". The
            // shortcut and the whole install folder, subfolders included, have to be gone
            // afterwards.
            Assert.Equal("/x {P3} /quiet /norestart", File.ReadAllText(msiexecLog).Trim());
            Assert.False(File.Exists(Path.Combine(desktop, AppInfo.Instance.ProductName + ".lnk")));
            Assert.False(Directory.Exists(installLocation));
        }

        [Fact]
        public void ProcessHelper_WaitsForCommandThatWritesMuchOutput()
        {
            // The command writes 1,000,000 bytes to stdout and the same to stderr. TryExecute must
            // return true within 20 s.
            var run = Task.Run(() => ProcessHelper.TryExecute("/bin/sh", "-c \"head -c 1000000 /dev/zero; head -c 1000000 /dev/zero >&2\"", null, true));

            Assert.True(run.Wait(20000));
            Assert.True(run.Result);
        }

        [Fact]
        public void ABPriceTest_ReturnsOpenUninstallPriceOfChannel()
        {
            using (var server = Sandbox.StartService(out var served))
            {
                Sandbox.WriteFile(Path.Combine(served, "ab", "price.json"), @"{ 'abPrice': {
                    'open': { 'uninstall': { 'isOpen': '1', 'price': '19.9' } },
                    'closed': { 'uninstall': { 'isOpen': '0', 'price': '5' } } } }");
                var url = Environment.GetEnvironmentVariable("HTTPCLIENTFACTORY_REDIRECT") + "/files/ab/price.json";
                var savePath = Path.Combine(Sandbox.Root, "price.json");

                // Channel "open" has isOpen "1", so its uninstall price is returned.
                // GetLocationPriceDaTa then gives the same price from the saved result.
                Assert.Equal("19.9", ABPriceTest.DynamicPriceCludle(url, savePath, "open").uninstall.price);
                Assert.Equal("19.9", ABPriceTest.GetLocationPriceDaTa().uninstall.price);
                // A channel with isOpen "0", a missing channel and a URL with no file all give
                // null rather than throwing.
                Assert.Null(ABPriceTest.DynamicPriceCludle(url, savePath, "closed"));
                Assert.Null(ABPriceTest.DynamicPriceCludle(url, savePath, "missing"));
                Assert.Null(ABPriceTest.DynamicPriceCludle(url + ".absent", savePath, "open"));
            }
        }

        [Fact]
        public void FileHelper_RoleFilesChooseGiftButtonAndReasonDialog()
        {
            // Both role files are deleted before and after the test, so the results depend only on
            // what this test writes.
            var rolePath = FileHelper.CreatUserRoleFilePath("uninstallerRole.txt", "ABTestRoleFile");
            var msgPath = FileHelper.CreatUserRoleFilePath("uninstallMsg.txt", "ABTestRoleFile");
            try
            {
                File.Delete(rolePath);
                File.Delete(msgPath);
                // With no files, the gift button is off and the reason dialog choice is "a".
                // Content "b" turns the button on and picks "b".
                Assert.False(FileHelper.IsRoleDejude());
                Assert.Equal("a", FileHelper.UninstallMsgCollect());

                File.WriteAllText(rolePath, "b");
                File.WriteAllText(msgPath, "b");
                Assert.True(FileHelper.IsRoleDejude());
                Assert.Equal("b", FileHelper.UninstallMsgCollect());
            }
            finally
            {
                File.Delete(rolePath);
                File.Delete(msgPath);
            }
        }

        [Fact]
        public void ReasonDialogModel_SendUninstallsAndSkipDoesNot()
        {
            var dialog = new UninstallInfomatVM();
            int closed = 0;
            dialog.CloseAction = () => closed++;
            // The dialog offers eight reasons.
            Assert.Equal(8, dialog.itemData.Count);

            // SendReportInstallCMD sets Result to true and SendReportCMD sets it to false. Each
            // calls CloseAction once, so closed reaches 2.
            dialog.SendReportInstallCMD.Execute(null);
            Assert.True(dialog.Result);
            dialog.SendReportCMD.Execute(null);
            Assert.False(dialog.Result);
            Assert.Equal(2, closed);
        }
    }
}
