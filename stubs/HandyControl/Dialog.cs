/*
 * Stand-in for HandyControl's Dialog: Show puts the view in a window over the window named by the
 * token (its class name; else the main window); Initialize gives the view its model, and
 * GetResultAsync completes with the model's Result when its CloseAction runs, closing the window.
 */
using HandyControl.Tools.Extension;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace HandyControl.Controls
{
    public class Dialog
    {
        public Window Host { get; private set; }

        public FrameworkElement View { get; private set; }

        public static Dialog Show<T>(string token) where T : FrameworkElement, new()
        {
            var owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.GetType().Name == token) ?? Application.Current.MainWindow;
            var view = new T();
            var host = new Window
            {
                Content = view,
                Owner = owner,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
            };
            host.Show();
            return new Dialog { Host = host, View = view };
        }
    }
}

namespace HandyControl.Tools.Extension
{
    public interface IDialogResultable<T>
    {
        T Result { get; set; }

        Action CloseAction { get; set; }
    }

    public static class DialogExtension
    {
        public static HandyControl.Controls.Dialog Initialize<TViewModel>(this HandyControl.Controls.Dialog dialog, Action<TViewModel> configure) where TViewModel : new()
        {
            var viewModel = new TViewModel();
            configure?.Invoke(viewModel);
            dialog.View.DataContext = viewModel;
            return dialog;
        }

        /// <summary>
        /// Closing the window by hand completes it with the model's Result as it stands.
        /// </summary>
        public static Task<TResult> GetResultAsync<TResult>(this HandyControl.Controls.Dialog dialog)
        {
            var result = new TaskCompletionSource<TResult>();
            var viewModel = (IDialogResultable<TResult>)dialog.View.DataContext;
            viewModel.CloseAction = () => dialog.Host.Close();
            dialog.Host.Closed += (sender, e) => result.TrySetResult(viewModel.Result);
            return result.Task;
        }
    }
}
