/*
 * Entry point. It first tries to relaunch the exe from a temp path and returns if that happened.
 * Otherwise it runs the WPF App inside a single-instance VisualBasic application wrapper. A second
 * instance never raises Startup, so _app stays null and that process does the exe-directory
 * cleanup itself.
 */
using Microsoft.VisualBasic.ApplicationServices;

using System;

using Uninstall.Configs;
using Uninstall.Utils;

namespace Uninstall
{
    internal class Program
    {

        static App _app;
        [STAThread]
        static void Main(string[] args)
        {

            if (ExeHelper.TryRunCurrentExeInTempPath(args)) return;
            var app = new SingleInstanceAppWrapper();
            app.Startup += SingleInstanceApp_Startup;
            app.Run(args);

            if (_app == null)
            {
                ExeHelper.TryDeleteCurrentExeDirectory();
            }
        }

        private static void SingleInstanceApp_Startup(object sender, StartupEventArgs e)
        {
            _app = new App();
            _app.InitializeComponent();
            _app.Run();
            // Cancelling stops the wrapper from going on to its own WinForms run loop once App.Run
            // has returned.
            e.Cancel = true;
        }

    }

    public class SingleInstanceAppWrapper : WindowsFormsApplicationBase
    {
        public SingleInstanceAppWrapper()
        {
            IsSingleInstance = true;
        }

    }

}
