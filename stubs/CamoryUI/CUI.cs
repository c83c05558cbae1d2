/*
 * Stand-in for CamoryUI's UI helpers and its thread-safe singleton builder.
 */
using System;
using System.Windows;

namespace CamoryUI
{
    public static class CUI
    {
        public static void ShowWarningMessageBox(string message)
        {
            CheckInvokeOnUI(() => MessageBox.Show(Application.Current?.MainWindow, message, Application.Current?.MainWindow?.Title ?? "", MessageBoxButton.OK, MessageBoxImage.Warning));
        }

        /// <summary>
        /// The string resource of that key in the application's resources, else the key itself.
        /// </summary>
        public static string GetLang(string key)
        {
            return Application.Current?.TryFindResource(key) as string ?? key;
        }

        /// <summary>
        /// Runs the action on the UI thread: at once when already there or when there is no application.
        /// </summary>
        public static void CheckInvokeOnUI(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }
    }

    public static class SingleInstanceBuilder<T> where T : new()
    {
        private static readonly Lazy<T> s_instance = new Lazy<T>(() => new T());

        public static T Get() => s_instance.Value;
    }
}
