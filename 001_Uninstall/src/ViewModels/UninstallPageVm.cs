/*
 * Base view model for the uninstall pages. Its commands forward navigation, exit and uninstall to
 * the shared UninstallProgressVm singleton. Uninstall can first switch off and remove the
 * background services. It then either uninstalls directly or, when FileHelper reports "b", shows
 * the reason dialog and uninstalls only if that dialog returns true. The members are virtual so
 * subclasses such as GetDiscountsPageVm can change a step.
 */
using CamoryUI;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using Netpower.ServiceInstaller;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Uninstall.Pages;
using Uninstall.Utils;
using Clipboard = System.Windows.Clipboard;


namespace Uninstall.ViewModels
{
    public class UninstallPageVm : UIVm
    {
        private bool _isClosePush;
        public ICommand UninstallCommand => EnsureCommand(Uninstall);

        public ICommand NextCommand => EnsureCommand(Next);

        public ICommand PreviousCommand => EnsureCommand(Previous);

        public ICommand DonotUninstallCommand => EnsureCommand(DonotUninstall);

        public ICommand CompleteCommand => EnsureCommand(Complete);

        /// <summary>
        /// Read only by Uninstall; false leaves the services untouched.
        /// </summary>
        public bool IsClosePush
        {
            get { return _isClosePush; }
            set { SetValue(ref _isClosePush, value, nameof(IsClosePush)); }
        }

        /// <summary>
        /// When IsClosePush is set, both background services are switched off and removed first.
        /// Failures there are ignored so the uninstall itself still runs, or, for role b, the reason
        /// dialog is shown.
        /// </summary>
        public virtual void Uninstall()
        {
            try
            {
                if (IsClosePush)
                {
                    ServiceInstallerHelper.SetState("NotifyServiceEnabled", false);
                    ServiceInstallerHelper.SetState("OpenWithServiceEnabled", false);
                    ServiceInstallerHelper.Uninstall();
                }

            }
            catch (Exception)
            {
            }

            // Role b asks for the reasons first; the dialog uninstalls when they are sent.
            if (FileHelper.UninstallMsgCollect() == "b")
                _ = ShowConfigMsgToastAsync();
            else
                UninstallProgressVm.Instance.Uninstall();
        }

        /// <summary>
        /// Shows UninstallInform in the host registered as "MainWindow" and awaits its bool. A
        /// false result leaves the user on the current page with nothing removed.
        /// </summary>
        async Task<bool> ShowConfigMsgToastAsync()
        {
            var result = await Dialog.Show<UninstallInform>("MainWindow")
                .Initialize<UninstallInfomatVM>(v =>
                {
                })
                .GetResultAsync<bool>();
            if (result)
            {
                UninstallProgressVm.Instance.Uninstall();
            }
            return result;
        }
        public virtual void Next()
        {
            UninstallProgressVm.Instance.NextPage();
        }

        public virtual void Previous()
        {
            UninstallProgressVm.Instance.PreviousPage();
        }

        public virtual void DonotUninstall()
        {
            UninstallProgressVm.Instance.Exit();
        }

        /// <summary>
        /// Ends the app just as DonotUninstall does; the two commands differ only in which page
        /// binds them.
        /// </summary>
        public virtual void Complete()
        {
            UninstallProgressVm.Instance.Exit();
        }
    }
}
