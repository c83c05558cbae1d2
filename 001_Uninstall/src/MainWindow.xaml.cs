/*
 * Main window that cancels its own closing while the shared UninstallProgressVm reports
 * Uninstalling, so an uninstall in progress can't be closed away.
 */
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Uninstall.ViewModels;

namespace Uninstall
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (UninstallProgressVm.Instance.State == UninstallState.Uninstalling)
            {
                e.Cancel = true;
            }
        }
    }
}
