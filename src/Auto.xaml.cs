/*
 * Runs a hidden helper window that schedules automatic wallpaper changes and hosts the tray icon.
 * The constructor places the window, starts a DispatcherTimer when auto change is on, builds the
 * tray icon and menu if enabled, watches the Software\DorreTor registry key and subscribes to
 * SourceInitialized to capture the window handle and start the double-click hook. Registry changes
 * restart the timer with a newly computed interval, and each tick changes the wallpaper
 * asynchronously and re-arms the timer in the completion callback. Hovering the tray icon shows
 * the window near the pointer with a refreshed next-change text, and leaving hides it again.
 * Closing stops the hook and the monitor and disposes the tray icon.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Forms;
using DorreTor.Module;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;
using ContextMenu = System.Windows.Forms.ContextMenu;
using DataFormats = System.Windows.Forms.DataFormats;
using DragDropEffects = System.Windows.Forms.DragDropEffects;
using DragEventArgs = System.Windows.Forms.DragEventArgs;
using MenuItem = System.Windows.Forms.MenuItem;
using MessageBox = System.Windows.MessageBox;

namespace DorreTor
{
    /// <summary>
    /// Auto.xaml 的交互逻辑
    /// </summary>
    public partial class Auto : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Null whenever the tray icon is turned off; the balloon hint, the hook start and OnClosed
        /// check it before use, while the menu handlers exist only once it has been built.
        /// </summary>
        private ExtendedNotifyIcon _notify;
        /// <summary>
        /// Fires once per scheduled change; every handler stops it before setting Interval, so the
        /// countdown restarts from the new value.
        /// </summary>
        private readonly DispatcherTimer _timer;
        private readonly RegistryUtils.RegistryMonitor _monitor;
        private readonly Win32HookDblClk _hook;

        /// <summary>
        /// Stays IntPtr.Zero until Auto_SourceInitialized runs; menuClose_Click passes it to
        /// Win32Api.CloseMonitors.
        /// </summary>
        private IntPtr _mainHandle = IntPtr.Zero;

        public Auto()
        {
            // InitializeComponent must run first, since SetWindowToBottomRightOfScreen reads the
            // Width and Height it leaves on the window.
            InitializeComponent();
            Common.SetTheme();
            SetWindowToBottomRightOfScreen();
            //修改下一次时间
            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(Common.CalculateNextTimeTotalSeconds(RegistryHelper.Minute * 60)) };
            // The interval is Common.CalculateNextTimeTotalSeconds of the period in seconds, e.g.
            // a Minute setting of 30 passes 1800; if auto change is off here, only
            // monitor_RegChanged can start the timer later.
            _timer.Tick += timer_Elapsed;
            if (RegistryHelper.AutoChanged)
            {
                //开启自动更换壁纸功能，启动定时器
                _timer.Start();
            }
            if (RegistryHelper.ShowNotifyIcon)
            {
                //显示托盘图标
                MinToNotify();
            }
            //注册表监视
            // Created here when missing (first run), so settings saved later are seen too.
            var softwareKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\DorreTor");
            if (softwareKey != null)
            {
                // Null only if the key can't be opened, so OnClosed has to check it for null.
                _monitor = new RegistryUtils.RegistryMonitor(softwareKey);
                _monitor.RegChanged += monitor_RegChanged;
                _monitor.Start();
            }
            //鼠标双击事件
            _hook = new Win32HookDblClk();
            _hook.DblClick += hook_DblClick;
            // The handle and the hook start wait for SourceInitialized; DataContext = this lets
            // the XAML bind to NextTime on this window.
            SourceInitialized += Auto_SourceInitialized;
            //操作页面数据绑定
            DataContext = this;
            //统计
            Common.RequestAnalyze();
        }
        /// <summary>
        /// Called for each double click the hook reports; it shows a usage hint balloon for up to
        /// 30 seconds and returns true.
        /// </summary>
        bool hook_DblClick(bool show)
        {
            // The 30000 ms balloon timeout keeps the tip up long enough to be read. Without the
            // tray icon there is no balloon.
            if (_notify != null)
                _notify.targetNotifyIcon.ShowBalloonTip(30000, "晴空桌面", "双击桌面可以显示或隐藏桌面图标", ToolTipIcon.Info);
            return true;
        }
        /// <summary>
        /// 下一次更换时间
        /// </summary>
        public string NextTime
        {
            get
            {
                // Computed on each read with no stored value, so the bound text changes only when
                // NotifyPropertyChanged("NextTime") is raised, which notify_MouseMove does
                // whenever the window becomes visible.
                if (RegistryHelper.AutoChanged)
                {
                    return string.Format("下次：{0}", Common.CalculateNextTime(RegistryHelper.Minute * 60).ToString("yyyy-MM-dd HH:mm"));
                }
                return "自动更换壁纸已关闭。";
            }
        }
        /// <summary>
        /// 将窗口定位到桌面右下方
        /// </summary>
        private void SetWindowToBottomRightOfScreen()
        {
            // 取得工作区的分辨率  
            Left = SystemParameters.WorkArea.Width - Width - 10; // 10是做一定的偏移，不然刚好躲在任务栏 
            // Work area coordinates leave out the taskbar, so with a bottom taskbar the window's
            // lower edge sits right on top of it.
            Top = SystemParameters.WorkArea.Height - Height;
        }
        // 在 SourceInitialized 事件发生后，你才能得到有效的  handle  
        // handler 用于处理用户鼠标双击事件
        private void Auto_SourceInitialized(object sender, EventArgs e)
        {
            // DblHide defaults to "True" when unset and is lowercased, so "True", "true" and
            // "Change" all start the hook; "False" or any other value leaves it off until the menu
            // turns it on.
            var value = ((string)RegistryHelper.Get("DblHide", "True")).ToLower();
            if (value.Equals("change") || value.Equals("true"))
            {
                _hook.Start(_notify != null ? _notify.targetNotifyIcon : null);
            }
            _mainHandle = new WindowInteropHelper(this).Handle;
            // The window stays hidden from here on and becomes visible only while the pointer is
            // over the tray icon.
            Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// 注册表监视
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void monitor_RegChanged(object sender, EventArgs e)
        {
            // Any exception is caught and dropped; one thrown after _timer.Stop leaves the timer
            // stopped.
            try
            {
                // Reapplied on every change under the key, whichever value changed.
                Common.SetTheme();
                if (RegistryHelper.AutoChanged)
                {
                    //修改下一次时间
                    var minute = 5;
                    try
                    {
                        // If Minute can't be read, the 5-minute default is kept.
                        minute = RegistryHelper.Minute;
                    }
                    catch
                    {
                    }

                    // Stopping before setting Interval restarts the countdown from now; e.g. a
                    // minute value of 10 passes 600 seconds to CalculateNextTimeTotalSeconds.
                    _timer.Stop();
                    _timer.Interval = TimeSpan.FromSeconds(Common.CalculateNextTimeTotalSeconds(minute * 60));
                    _timer.Start();
                }
                else
                {
                    // Turned off: no change is left pending.
                    _timer.Stop();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 定时器时间触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer_Elapsed(object sender, EventArgs e)
        {
            // Stopped first so no second tick arrives while the asynchronous change runs; the
            // callback is what re-arms it.
            _timer.Stop();
            // The change time is saved in ticks before the wallpaper is set.
            RegistryHelper.LastAutoChangedTime = DateTime.Now.Ticks;
            Wallpaper.SetWallpaperRandomAsync(delegate
            {
                //修改下一次时间
                _timer.Interval = TimeSpan.FromSeconds(Common.CalculateNextTimeTotalSeconds(RegistryHelper.Minute * 60));
                // AutoChanged is checked again inside the callback because it may have been
                // switched off during the change; the new Interval is set either way.
                if (RegistryHelper.AutoChanged)
                {
                    _timer.Start();
                }
            }, null);
        }
        /// <summary>
        /// 创建托盘图标
        /// </summary>
        public void MinToNotify()
        {
            // Guards against building a second icon and menu if this is called again.
            if (_notify == null)
            {
                _notify = new ExtendedNotifyIcon();
                _notify.MouseMove += notify_MouseMove;
                _notify.MouseLeave += notify_MouseLeave;
                _notify.targetNotifyIcon.MouseDoubleClick += notify_DoubleClick;

                _notify.targetNotifyIcon.ContextMenu = new ContextMenu();
                var menuMain = new MenuItem("打开晴空桌面") { DefaultItem = true };
                menuMain.Click += menuMain_Click;
                _notify.targetNotifyIcon.ContextMenu.MenuItems.Add(menuMain);

                var menuChange = new MenuItem("换一张");
                menuChange.Click += menuChange_Click;
                _notify.targetNotifyIcon.ContextMenu.MenuItems.Add(menuChange);

                // Read once here; the two double-click items are checked by case-insensitive
                // match, so "False" leaves both unchecked.
                var value = (string)RegistryHelper.Get("DblHide", "True");

                // The Tag is the value saved under DblHide when this item is checked, and
                // menuDbl_Click uses the two tags to find the pair.
                var menuDblHide = new MenuItem("双击隐藏桌面图标") { Tag = "True" };
                menuDblHide.Click += menuDbl_Click;
                menuDblHide.Checked = (String.Compare(value, "True", StringComparison.OrdinalIgnoreCase) == 0);
                _notify.targetNotifyIcon.ContextMenu.MenuItems.Add(menuDblHide);

                var menuDblChange = new MenuItem("双击更换壁纸") { Tag = "Change" };
                menuDblChange.Click += menuDbl_Click;
                menuDblChange.Checked = (String.Compare(value, "Change", StringComparison.OrdinalIgnoreCase) == 0);
                _notify.targetNotifyIcon.ContextMenu.MenuItems.Add(menuDblChange);

                var menuClose = new MenuItem("关闭显示器");
                menuClose.Click += menuClose_Click;
                _notify.targetNotifyIcon.ContextMenu.MenuItems.Add(menuClose);

                // The calendar and weather marks show whether the app held those objects when the
                // menu was built.
                var menuCalendar = new MenuItem("显示日历") { Checked = (App.CurrentApp.Calendar != null) };
                menuCalendar.Click += menuCalendar_Click;
                _notify.targetNotifyIcon.ContextMenu.MenuItems.Add(menuCalendar);

                var menuWeather = new MenuItem("显示天气") { Checked = (App.CurrentApp.Weather != null) };
                menuWeather.Click += menuWeather_Click;
                _notify.targetNotifyIcon.ContextMenu.MenuItems.Add(menuWeather);

                var menuExit = new MenuItem("退出");
                menuExit.Click += menuExit_Click;
                _notify.targetNotifyIcon.ContextMenu.MenuItems.Add(menuExit);
                var rm = new System.Resources.ResourceManager(typeof(Properties.Resources));
                _notify.targetNotifyIcon.Icon = (System.Drawing.Icon)rm.GetObject("logo");
            }
        }

        void menuWeather_Click(object sender, EventArgs e)
        {
            // Checked is read back from App.CurrentApp.Weather after the toggle instead of being
            // flipped, so both the mark and the saved IsShowWeather follow the actual state.
            App.CurrentApp.ToggleWeather();
            System.Windows.Forms.MenuItem item = sender as System.Windows.Forms.MenuItem;
            item.Checked = (App.CurrentApp.Weather != null);
            RegistryHelper.IsShowWeather = item.Checked;
        }

        void menuCalendar_Click(object sender, EventArgs e)
        {
            // Works like menuWeather_Click, for the calendar and IsShowCalendar.
            App.CurrentApp.ToggleCalendar();
            System.Windows.Forms.MenuItem item = sender as System.Windows.Forms.MenuItem;
            item.Checked = (App.CurrentApp.Calendar != null);
            RegistryHelper.IsShowCalendar = item.Checked;
        }

        void menuClose_Click(object sender, EventArgs e)
        {
            Win32Api.CloseMonitors(_mainHandle);
        }

        private void notify_MouseLeave()
        {
            // Hides the window as soon as the pointer leaves the tray icon.
            if (Visibility == Visibility.Visible)
            {
                Visibility = Visibility.Hidden;
            }
        }

        private void notify_MouseMove()
        {
            // NextTime is raised only on the hidden-to-visible switch, so the text refreshes once
            // per hover rather than on every move.
            if (Visibility == Visibility.Hidden)
            {
                Visibility = Visibility.Visible;
                NotifyPropertyChanged("NextTime");
            }

            // Reads the non-public static SystemParameters.Dpi by reflection; if any part fails
            // the value stays 96, which means no scaling.
            float dpix = 96;
            try
            {
                dpix = (int)typeof(SystemParameters).GetProperty("Dpi", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null, null);
            }
            catch
            {
            }

            // Mouse position is in device pixels, so dividing by dpix/96 turns it into WPF units;
            // e.g. dpix 144 and X 1500 give 1000, and Left is 1000 minus half the width, capped so
            // the right edge stays 5 units inside the work area.
            Left = Math.Min(Control.MousePosition.X / (dpix / 96f) - Width / 2, SystemParameters.WorkArea.Width - Width - 5);
            // The bottom edge goes 5 units above the pointer, capped so the window never drops
            // below the work area.
            Top = Math.Min(Control.MousePosition.Y / (dpix / 96f) - Height - 5, SystemParameters.WorkArea.Height - Height);
        }

        /// <summary>
        /// 双击菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuDbl_Click(object sender, EventArgs e)
        {
            var item = sender as MenuItem;
            if (item != null)
            {
                // The two tagged items act as radio options that can both be off: checking one
                // starts the hook and saves its Tag, unchecking it stops the hook and saves
                // "False".
                item.Checked = !item.Checked;
                if (item.Checked)
                {
                    _hook.Start(_notify.targetNotifyIcon);
                    RegistryHelper.Set("DblHide", item.Tag as string);
                }
                else
                {
                    _hook.Stop();
                    RegistryHelper.Set("DblHide", "False");
                }

                foreach (MenuItem menu in _notify.targetNotifyIcon.ContextMenu.MenuItems)
                {
                    // Only the items tagged "True" or "Change" are touched; the other menu entries
                    // have no Tag.
                    if ("True".Equals(menu.Tag) || "Change".Equals(menu.Tag))
                    {
                        if (menu != item)
                        {
                            menu.Checked = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 换一张
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuChange_Click(object sender, EventArgs e)
        {
            // Changes the wallpaper on demand; on failure the callback shows the error text in a
            // message box.
            Wallpaper.SetWallpaperRandomAsync(delegate(bool result, string error)
                {
                    if (!result)
                    {
                        MessageBox.Show(error);
                    }
                }, null);
        }
        /// <summary>
        /// 打开设置主界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuMain_Click(object sender, EventArgs e)
        {
            App.CurrentApp.ShowMain();
        }
        /// <summary>
        /// 退出程序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuExit_Click(object sender, EventArgs e)
        {
            App.exit = true;
            App.CurrentApp.Shutdown();
        }
        protected override void OnClosed(EventArgs e)
        {
            // Releases the hook, tray icon and registry monitor set up in the constructor before
            // the base close handling runs.
            _hook.Stop();
            if (_notify != null)
            {
                _notify.Dispose();
            }
            if (_monitor != null)
            {
                _monitor.Stop();
            }
            base.OnClosed(e);
        }
        /// <summary>
        /// 托盘图标双击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void notify_DoubleClick(object sender, EventArgs e)
        {
            App.CurrentApp.ShowMain();
        }
        #region 接口
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Within this file only NextTime is notified, so the XAML rereads that property.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
