/*
 * Drives the uninstall window as one shared view model: an ordered list of pages, the current
 * page, and a timed progress bar tied to running the registered uninstall actions. Callers
 * register pages and actions, then call Uninstall. Uninstall shows the progress page, starts a
 * timer that creeps toward 99 percent, runs every action in order on a background task, and then
 * calls ProgressDone to race the bar to 100. When the bar passes 100, the timer stops and
 * OnInstalled marks the state and moves to the next page, or shuts the application down when no
 * page follows.
 */
using CamoryUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Uninstall.Configs;
using Uninstall.Utils;

namespace Uninstall.ViewModels
{
    /// <summary>
    /// 卸载过程的视图模型对象。
    /// </summary>
    public class UninstallProgressVm : UIVm
    {
        #region 单例模式（线程安全）

        /// <summary>
        /// 单例对象。
        /// </summary>
        public static UninstallProgressVm Instance => SingleInstanceBuilder<UninstallProgressVm>.Get();

        #endregion

        #region 页面管理

        /// <summary>
        /// 向下移动页面的候选项。
        /// </summary>
        private readonly List<UninstallPageItem> _pages = new List<UninstallPageItem>();

        /// <summary>
        /// 是否使用方案B.
        /// </summary>
        private bool _isRoleB = false;


        /// <summary>
        /// Setting the item also updates CurrentPage and TopPage through OnCurrentPageItemChanged,
        /// passed to SetValue as a callback; those two have private setters, so they follow the
        /// item.
        /// </summary>
        private UninstallPageItem _currentPageItem;
        /// <summary>
        /// 当前显示的页面项。
        /// </summary>
        public UninstallPageItem CurrentPageItem
        {
            get => _currentPageItem;
            set { SetValue(ref _currentPageItem, value, OnCurrentPageItemChanged); }
        }

        /// <summary>
        /// 当前显示的页面改变时该事件发生。
        /// </summary>
        private void OnCurrentPageItemChanged(UninstallPageItem newValue, UninstallPageItem oldValue)
        {
            if (newValue == null)
            {
                CurrentPage = null;
                TopPage = false;
            }
            else
            {
                CurrentPage = newValue.Page;
                TopPage = newValue.Top;
            }
        }

        private Control _currentPage;
        /// <summary>
        /// 当前页面的内容。
        /// </summary>
        public Control CurrentPage
        {
            get => _currentPage;
            private set { SetValue(ref _currentPage, value); }
        }

        private bool _topPage;
        /// <summary>
        /// 当前页面是否需要将页面位置置顶显示。
        /// </summary>
        public bool TopPage
        {
            get => _topPage;
            private set { SetValue(ref _topPage, value); }
        }

        /// <summary>
        /// 注册一系列的页面，按指定的顺序对外呈现。
        /// </summary>
        /// <param name="items">页面对象。</param>
        public void RegisterPage(params UninstallPageItem[] items)
        {
            // Replaces any earlier list, drops null entries and keeps the given order; with no
            // usable items, the current item becomes null and so does CurrentPage.
            _pages.Clear();

            if (items?.Count() > 0)
            {
                foreach (var item in items)
                {
                    if (item == null) { continue; }
                    _pages.Add(item);
                }
            }


            CurrentPageItem = _pages.FirstOrDefault();

        }

        /// <summary>
        /// 下一个页面的具体实现。
        /// </summary>
        /// <returns>返回是否移动成功。</returns>
        private bool NextPageCore()
        {
            // With no current item, the last page is chosen and true is returned, even when the
            // list is empty.
            if (CurrentPageItem == null)
            {
                CurrentPageItem = _pages.LastOrDefault();
                return true;
            }
            else
            {
                // Gives false at the last page or when the current item is not in the list (index
                // -1); OnInstalled relies on this to decide whether to exit.
                int index = _pages.FindIndex(p => p == CurrentPageItem);
                //空间超出的话，就不再移动
                bool CanMove = 0 <= index && index < (_pages.Count - 1);
                if (CanMove)
                {
                    CurrentPageItem = _pages[index + 1];
                    return true;
                }
                else return false;
            }
        }

        /// <summary>
        /// 显示下一页内容。
        /// </summary>
        public void NextPage()
        {
            // Moves the same way as NextPageCore but does not report whether a move happened.
            if (CurrentPageItem == null)
            {
                CurrentPageItem = _pages.LastOrDefault();
            }
            else
            {
                int index = _pages.FindIndex(p => p == CurrentPageItem);
                if (0 <= index && index < (_pages.Count - 1))
                {
                    CurrentPageItem = _pages[index + 1];
                }
            }
        }

        /// <summary>
        /// 显示上一页内容。
        /// </summary>
        public void PreviousPage()
        {
            if (CurrentPageItem == null)
            {
                CurrentPageItem = _pages.FirstOrDefault();
            }
            else
            {

                int index = _pages.FindIndex(p => p == CurrentPageItem);
                // At the first page, or when the current item is not registered, nothing changes.
                if (0 < index && index < _pages.Count)
                {
                    CurrentPageItem = _pages[index - 1];
                }
            }
        }

        /// <summary>
        /// 是否使用gifbutton
        /// </summary>
        public bool IsRoleB
        {
            get => _isRoleB;
            // Unlike the other properties, this setter does not go through SetValue.
            set { _isRoleB = value; }
        }
        #endregion
        #region 卸载过程的实现

        private UninstallState _state;
        /// <summary>
        /// 卸载的状态。
        /// </summary>
        public UninstallState State
        {
            // Set to Uninstalling when Uninstall starts and to Uninstalled in OnInstalled.
            get => _state;
            private set { SetValue(ref _state, value); }
        }

        private float _installProgressValue;
        /// <summary>
        /// 卸载进度的当前值，取值在1-100之间。
        /// </summary>
        public float InstallProgressValue
        {
            // Ranges from 0 to 100: ProgressDo resets it to 0, and the tick handler caps it at 99
            // until ProgressDone, then at 100.
            get => _installProgressValue;
            set { SetValue(ref _installProgressValue, value); }
        }


        #region 进度条进度管理

        /// <summary>
        /// 进度条更新的计时器。
        /// </summary>
        private DispatcherTimer _progressTimer;

        /// <summary>
        /// 进度是否已进入尽快完成阶段。
        /// </summary>
        private bool _isProgressDone;

        /// <summary>
        /// 启动进度条更新功能。
        /// </summary>
        /// <param name="seconds">进度条到100%的时间长度（单位：秒）。</param>
        private void StartProgressTimer(int seconds = 60)
        {
            // Double-checked so that only one timer exists; a second call while a timer is alive
            // keeps the old interval.
            if (_progressTimer == null)
            {
                lock (this)
                {
                    if (_progressTimer == null)
                    {
                        if (seconds < 1) { seconds = 1; }
                        _progressTimer = new DispatcherTimer();
                        // 100 steps of one percent fill the bar, so the interval is seconds times
                        // 10 ms, e.g. 60 seconds gives 600 ms per tick; seconds below 1 become 1.
                        _progressTimer.Interval = TimeSpan.FromMilliseconds((seconds * 1000) / 100);
                        _progressTimer.Tick += ProgressTimer_Tick;
                        _progressTimer.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// 关闭进度条更新功能。
        /// </summary>
        private void StopProgressTimer()
        {
            if (_progressTimer != null)
            {
                lock (this)
                {
                    if (_progressTimer != null)
                    {
                        // The disabled timer is dropped so that StartProgressTimer can create a
                        // new one.
                        _progressTimer.IsEnabled = false;
                        _progressTimer = null;
                    }
                }
            }
        }

        /// <summary>
        /// 进度条更新触发的方法。
        /// </summary>
        private void ProgressTimer_Tick(object sender, EventArgs e)
        {
            var value = InstallProgressValue;
            // Done phase: one percent per tick up to 100, then one more tick stops the timer and
            // calls OnInstalled, e.g. 99, then 100, then 101 is clamped to 100 and the bar
            // finishes.
            if (_isProgressDone)
            {
                value++;
                if (value > 100)
                {
                    this.InstallProgressValue = 100;
                    StopProgressTimer();
                    OnInstalled();
                }
                else
                {
                    this.InstallProgressValue = value;
                }
            }
            else
            {
                // Working phase: one percent per tick but never above 99, so the bar waits at 99
                // until ProgressDone while the actions still run.
                if (value > 99)
                {
                    InstallProgressValue = 99;
                }
                else
                {
                    value++;
                    if (value > 99)
                    {
                        InstallProgressValue = 99;
                    }
                    else
                    {
                        InstallProgressValue = value;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// 开始卸载进度条的进度。
        /// </summary>
        /// <param name="seconds">至少完成时间（单位：秒）。</param>
        public void ProgressDo(int seconds = 60)
        {
            // The reset to 0 happens on the calling thread, while the timer is started through
            // CUI.CheckInvokeOnUI; a DispatcherTimer ticks on the dispatcher of the thread that
            // created it.
            InstallProgressValue = 0;
            CUI.CheckInvokeOnUI(() => StartProgressTimer(seconds));

        }

        /// <summary>
        /// 尽快完成进度条的卸载。
        /// </summary>
        /// <param name="isCompleted">任务是否已经完成。</param>
        public void ProgressDone(bool isCompleted = true)
        {
            if (isCompleted)
            {
                // Spreads the remaining percent over about 500 ms: at 40 percent, remain is 60 and
                // the interval is 500/60, about 8.3 ms, so 61 ticks take roughly half a second;
                // remain is clamped to 1 through 100.
                float remain = 100 - InstallProgressValue;
                if (remain < 1) { remain = 1; }
                if (remain > 100) { remain = 100; }
                var speed = 500 / remain;
                // _progressTimer is used without a null check, so ProgressDo must have started it
                // first; the timer is disabled while its interval changes and then enabled again.
                _progressTimer.IsEnabled = false;
                _progressTimer.Interval = TimeSpan.FromMilliseconds(speed);
                _isProgressDone = true;
                _progressTimer.IsEnabled = true;
            }
            else
            {
                // With isCompleted false, the bar stops where it is and OnInstalled never runs.
                CUI.CheckInvokeOnUI(StopProgressTimer);
            }
        }

        /// <summary>
        /// 当卸载完成时触发的方法。
        /// </summary>
        private void OnInstalled()
        {
            // Called from the tick handler once the bar passes 100; from the progress page, it
            // moves to the following page and exits when there is none.
            State = UninstallState.Uninstalled;
            //卸载完成显示下一页
            if (!NextPageCore())
            {
                Exit();
            }
        }

        private readonly List<UninstallAction> _uninstallActions = new List<UninstallAction>();

        /// <summary>
        /// 注册一系列的方法，卸载时按指定的顺序调用。
        /// </summary>
        /// <param name="actions"></param>
        public void RegisterUninstallActions(params UninstallAction[] actions)
        {
            // Replaces earlier actions, skips nulls and keeps the order in which Uninstall runs
            // them.
            _uninstallActions.Clear();
            if (actions?.Count() > 0)
            {
                foreach (var action in actions)
                {
                    if (action == null) { continue; }
                    _uninstallActions.Add(action);
                }
            }
        }

        /// <summary>
        /// 开始卸载动作。
        /// </summary>
        public async void Uninstall()
        {
            // Being async void, this cannot be awaited by callers; completion shows up through
            // State and the page change in OnInstalled, and if no page is flagged as the progress
            // page, the current item becomes null.
            State = UninstallState.Uninstalling;

            //切换到卸载进度页面
            CurrentPageItem = _pages.FirstOrDefault(p => p.IsUninstallProgressPage);
            //开始卸载界面进度条
            ProgressDo(60);
            //后台线程调用的卸载方法
            await Task.Run(() =>
            {
                // Product info is looked up once on the background thread and shared through one
                // context object that is passed to every action in turn.
                var productInfo = RegistryHelper.GetProductInfo(AppInfo.Instance.ProductCode, AppInfo.Instance.RegistryHive, AppInfo.Instance.RegistryView);
                var context = new UninstallContext
                {
                    ProductInfo = productInfo,
                    ProductCode = AppInfo.Instance.ProductCode
                };
                // Actions run one after another; when they finish before the 60-second bar,
                // ProgressDone then speeds it ahead, and when they take longer, the bar waits at
                // 99.
                foreach (var action in _uninstallActions)
                {
                    //某个动作出错（如文件被占用）时继续后面的动作，进度照常完成
                    try { action(context); }
                    catch { }
                }
            });

            //卸载完成结束进度
            ProgressDone(true);
        }

        /// <summary>
        /// 关闭应用程序。
        /// </summary>
        public void Exit()
        {
            // Application.Current.Shutdown ends the whole WPF application, not only this window.
            Application.Current.Shutdown();
        }
        #endregion
    }
}
