/*
 * View model for the discount offer page. It shows a price and a growing "claimed" counter. The
 * price comes from an AB-test price config, and falls back to 9 on any failure or missing data.
 * The counter starts from the count saved in TempConfig plus a random 10–199, then rises by 1 or 2
 * on a timer whose interval is re-rolled to 1–9 seconds every tick. Each new value is written back
 * to TempConfig. GetDiscounts launches the installed app with --uninstall-act and exits the
 * uninstaller instead of uninstalling.
 */
using CamoryUI;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Uninstall.Configs;
using Uninstall.Utils;

namespace Uninstall.ViewModels
{
    public class GetDiscountsPageVm : UninstallPageVm
    {
        /// <summary>
        /// Matches the fallback in SetUninstallDynamic, so the page shows 9 until a loaded price
        /// replaces it.
        /// </summary>
        private double _price = 9;

        public double Price
        {
            get { return _price; }
            set { SetValue(ref _price, value, nameof(Price)); }
        }

        private int _claimedCount;

        public int ClaimedCount
        {
            get { return _claimedCount; }
            set { SetValue(ref _claimedCount, value, nameof(ClaimedCount)); }
        }

        public ICommand GetDiscountsCommand => EnsureCommand(GetDiscounts);

        public GetDiscountsPageVm()
        {
            // Next(10, 200) gives 10–199, so a saved 500 becomes 510–699. It is saved at once so
            // the next run starts higher.
            ClaimedCount = TempConfig.Instance.ClaimedCount + new Random().Next(10, 200);
            TempConfig.Instance.ClaimedCount = ClaimedCount;
            StartClaimedCountTimer();


            Price = SetUninstallDynamic();

        }
        /// <summary>
        /// Refreshes the price config from a URL carrying the current time as a query string, with
        /// a file under Documents as the local copy. It then reads the stored data back. A null
        /// model, a null uninstall section or a parse exception all yield 9.
        /// </summary>
        public double SetUninstallDynamic()
        {
            try
            {
                ABPriceTest.DynamicPriceCludle($"http://feedback.example/NetPowerZip/ABTest/windows_unzip_uninstall_dynamic_price.json?{DateTime.Now:yyyyMMddHHmmss}",
                   Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), @"NetPowerZIPData\QnyConfig\windows_unzip_uninstall_dynamic_price.json"), string.Empty);
                var loadDataModel = ABPriceTest.GetLocationPriceDaTa();
                if (loadDataModel != null)
                {
                    if (loadDataModel.uninstall != null)
                    {
                        return double.Parse(loadDataModel.uninstall.price);
                    }
                }
            }
            catch (Exception)
            {

            }
            return 9;
        }
        public virtual void GetDiscounts()
        {
            // Prefers the location from registration-mode arguments, and falls back to the
            // registry install location for ProductCode.
            var location = CommandArgs.Value?.AppLocation;
            if (string.IsNullOrWhiteSpace(location))
            {
                var productInfo = RegistryHelper.GetProductInfo(AppInfo.Instance.ProductCode, AppInfo.Instance.RegistryHive, AppInfo.Instance.RegistryView);
                location = productInfo?.InstallLocation;

                if (string.IsNullOrWhiteSpace(location))
                {
                    CUI.ShowWarningMessageBox(CUI.GetLang("L_Msg_NotFoundInstalledApp"));
                    return;
                }
            }
            string exePath;
            // Path.Combine throws on illegal path characters, which is treated the same as a
            // missing install.
            try
            {
                exePath = Path.Combine(location, AppInfo.Instance.AppExeName);
            }
            catch
            {
                CUI.ShowWarningMessageBox(CUI.GetLang("L_Msg_NotFoundInstalledApp"));
                return;
            }
            // Only exits after the launch attempt; no uninstall action runs on this path.
            ProcessHelper.TryRun(exePath, "--uninstall-act", false);
            UninstallProgressVm.Instance.Exit();
        }



        /// <summary>
        /// Created once by StartClaimedCountTimer and re-armed on every tick; set back to null only
        /// by StopClaimedCountTimer.
        /// </summary>
        private DispatcherTimer _claimedCountTimer;

        private void StartClaimedCountTimer()
        {
            lock (this)
            {
                // The null check makes a second start a no-op instead of attaching a second Tick
                // handler.
                if (_claimedCountTimer == null)
                {
                    _claimedCountTimer = new DispatcherTimer();
                    _claimedCountTimer.Interval = GetClaimedCountTimerInterval();
                    _claimedCountTimer.Tick += ClaimedCountTimer_Tick;
                    _claimedCountTimer.Start();
                }
            }
        }

        private void ResetClaimedCountTimer()
        {
            lock (this)
            {
                if (_claimedCountTimer != null)
                {
                    _claimedCountTimer.Stop();
                    _claimedCountTimer.Interval = GetClaimedCountTimerInterval();
                    _claimedCountTimer.Start();
                }
            }
        }

        /// <summary>
        /// Detaches the handler and drops the timer, so a later start builds a fresh one.
        /// </summary>
        private void StopClaimedCountTimer()
        {
            lock (this)
            {
                if (_claimedCountTimer != null)
                {
                    _claimedCountTimer.Stop();
                    _claimedCountTimer.Tick -= ClaimedCountTimer_Tick;
                    _claimedCountTimer = null;
                }
            }
        }

        private TimeSpan GetClaimedCountTimerInterval()
        {
            // Next(1, 10) excludes 10, so the interval is 1 to 9 whole seconds.
            return TimeSpan.FromSeconds(new Random().Next(1, 10));
        }

        private void ClaimedCountTimer_Tick(object sender, EventArgs e)
        {
            // Re-rolls the interval before counting, so ticks come at uneven gaps.
            ResetClaimedCountTimer();
            // Next(1, 3) adds 1 or 2, so 510 becomes 511 or 512.
            ClaimedCount += new Random().Next(1, 3);
            TempConfig.Instance.ClaimedCount = ClaimedCount;
        }
    }
}
