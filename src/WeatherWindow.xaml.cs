/*
 * Shows the current weather for the stored area in a small window that stays off the taskbar and
 * does not take focus. Its position is kept in application Settings. Left and Top are bound
 * two-way to MainWndLeft and MainWndTop, whose change callbacks copy each move into Settings while
 * the window is visible, and Settings are saved on close. On load the window applies extended
 * styles and the topmost flag, fetches the weather, and starts a 30-minute timer that fetches it
 * again. If no valid area is stored, RefreshInfo looks one up by IP or opens
 * WeatherSettingsWindow, whose Changed event triggers a new fetch.
 */
using System;
using System.Windows;
using System.Windows.Data;
using DorreTor.Api;
using DorreTor.Module;
using Settings = DorreTor.Properties.Settings;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace DorreTor {
    /// <summary>
    /// WeatherWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WeatherWindow {
        /// <summary>
        /// Position changes made while the window is not visible are not written back to Settings.
        /// MainWndTopProperty below follows the same rule.
        /// </summary>
        public static readonly DependencyProperty MainWndLeftProperty = DependencyProperty.Register("MainWndLeft",typeof(double),typeof(WeatherWindow),
                                                                                                   new PropertyMetadata(0.0,(o,args) => {
            var wnd = o as WeatherWindow;
            if (wnd != null && wnd.IsVisible) {
                Settings.Default.WeatherWndLeft = wnd.MainWndLeft;
            }
        }));

        public static readonly DependencyProperty MainWndTopProperty = DependencyProperty.Register("MainWndTop",typeof(double),typeof(WeatherWindow),
                                                                                                  new PropertyMetadata(0.0,(o,args) => {
            var wnd = o as WeatherWindow;
            if (wnd != null && wnd.IsVisible) {
                Settings.Default.WeatherWndTop = wnd.MainWndTop;
            }
        }));

        public static readonly DependencyProperty WeatherImageProperty = DependencyProperty.Register("WeatherImage",typeof(string),typeof(WeatherWindow),new PropertyMetadata(null));
        public static readonly DependencyProperty WeatherInfoProperty = DependencyProperty.Register("WeatherInfo",typeof(string),typeof(WeatherWindow),new PropertyMetadata(null));
        private readonly DispatcherTimer _timer;

        public WeatherWindow() {
            this.InitializeComponent();

            this.Loaded += this.WeatherWindow_Loaded;
            // WeatherWnd acts as a one-time flag. When it is set, a default position is computed,
            // the flag is cleared, and Settings are saved at once so this runs only once.
            if (Settings.Default.WeatherWnd) {
                Settings.Default.WeatherWndLeft = SystemParameters.WorkArea.Width - this.Width;
                // Places the window in the bottom-right corner, above the calendar window if there
                // is one. For example, a 1920x1040 work area, a 200x150 window and a 300-high
                // calendar give Left 1720 and Top 590.
                Settings.Default.WeatherWndTop = SystemParameters.WorkArea.Height - this.Height - (App.CurrentApp.Calendar != null ? App.CurrentApp.Calendar.Height : 0);
                Settings.Default.WeatherWnd = false;
                Settings.Default.Save();
            }
            // Clamps the stored position into the work area. Using the sizes above, a stored Left
            // of 2000 becomes 1720 and a stored Left of -50 becomes 0.
            Settings.Default.WeatherWndLeft = Math.Max(0,Math.Min(SystemParameters.WorkArea.Width - this.Width,Settings.Default.WeatherWndLeft));
            Settings.Default.WeatherWndTop = Math.Max(0,Math.Min(SystemParameters.WorkArea.Height - this.Height,Settings.Default.WeatherWndTop));
            // These values are set before the bindings are created, so Left and Top start from the
            // clamped position. After that, a drag updates these properties through the binding.
            this.MainWndLeft = Settings.Default.WeatherWndLeft;
            this.MainWndTop = Settings.Default.WeatherWndTop;
            this.SetBinding(WeatherWindow.LeftProperty,new Binding("MainWndLeft") { Source = this,Mode = BindingMode.TwoWay });
            this.SetBinding(WeatherWindow.TopProperty,new Binding("MainWndTop") { Source = this,Mode = BindingMode.TwoWay });
            // The timer ticks on this window's dispatcher, so RefreshInfo runs on the UI thread.
            _timer = new DispatcherTimer(TimeSpan.FromMinutes(30),DispatcherPriority.Normal,(s,a) => this.RefreshInfo(),this.Dispatcher);
        }

        /// <summary>
        /// Saves the position collected by the change callbacks, then stops the timer so it no
        /// longer calls RefreshInfo.
        /// </summary>
        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            Settings.Default.Save();
            _timer.Stop();
        }

        /// <summary>
        /// A left-button press anywhere in the window starts a drag. The resulting Left and Top
        /// changes flow through the bindings into Settings.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            this.DragMove();
        }

        public double MainWndLeft
        {
            get { return (double)GetValue(MainWndLeftProperty); }
            set { SetValue(MainWndLeftProperty,value); }
        }

        public double MainWndTop
        {
            get { return (double)GetValue(MainWndTopProperty); }
            set { SetValue(MainWndTopProperty,value); }
        }

        void WeatherWindow_Loaded(object sender,RoutedEventArgs e) {
            var interop = new WindowInteropHelper(this);
            // This is done in Loaded, once the native handle exists. WS_EX_TOOLWINDOW keeps the
            // window off the taskbar and out of Alt+Tab, and WS_EX_NOACTIVATE stops clicks from
            // activating it.
            var exStyle = (int)Win32Api.GetWindowLong(interop.Handle,(int)Win32Api.GetWindowLongFields.GWL_EXSTYLE);
            exStyle |= (int)Win32Api.ExtendedWindowStyles.WS_EX_TOOLWINDOW;
            exStyle |= (int)Win32Api.ExtendedWindowStyles.WS_EX_NOACTIVATE;
            Win32Api.SetWindowLong(interop.Handle,(int)Win32Api.GetWindowLongFields.GWL_EXSTYLE,(IntPtr)exStyle);
            this.Refresh();
            this.RefreshInfo();
            _timer.Start();
        }

        /// <summary>
        /// Public so the topmost flag can be applied again after it changes in the registry.
        /// </summary>
        public void Refresh() {
            this.Topmost = RegistryHelper.IsShowWeatherTopmost;
        }

        public string WeatherImage
        {
            get { return (string)GetValue(WeatherImageProperty); }
            set { SetValue(WeatherImageProperty,value); }
        }

        public string WeatherInfo
        {
            get { return (string)GetValue(WeatherInfoProperty); }
            set { SetValue(WeatherInfoProperty,value); }
        }

        private void RefreshInfo() {
            // If no three-part area is stored, the area is looked up by IP. On success it is saved
            // and the method retries; otherwise the settings dialog opens, unless it is already
            // open, so the user can pick one.
            var city = RegistryHelper.WeatherArea.Split('|');
            if (city.Length != 3) {
                // The response is expected as a '|'-joined area string. Only its part count is
                // checked before it is stored.
                Http.GetAsync(System.Configuration.ConfigurationManager.AppSettings["WeatherUrl"] + "?a=location&ip=",s => {
                                                                                   if ((s != null) && (s.Split('|').Length == 3)) {
                                                                                       RegistryHelper.WeatherArea = s;
                                                                                       this.RefreshInfo();
                                                                                   } else if (this.OwnedWindows.Count == 0) {
                                                                                       this.SettingsClick(null,null);
                                                                                   }
                                                                               });
                return;
            }
            var uri = System.Configuration.ConfigurationManager.AppSettings["WeatherUrl"] + "?a=weather2";
            // Only the third, deepest id is sent to the weather service.
            var code = city[2];
            if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(code)) {
                var body = "code=" + code;
                // If the response does not parse, the previous image and text stay on screen.
                Http.Post(uri,body,result => {
                                               var weather = JsonParser.Parse<ApiWeather>(result);
                                               if (weather == null)
                                                   return;
                                               this.WeatherImage = weather.condition.image;
                                               // Without air-quality data the text is limited to
                                               // city, temperatures, condition, wind and humidity.
                                               // With it, air index and PM2.5 lines are added, and
                                               // lines are separated by CRLF.
                                               this.WeatherInfo = weather.aqi != null ? string.Format("{0}\r\n{1} / {2}~{3}\r\n{4}\r\n{5}\r\n湿度:{6}\r\n空气指数:{7}({8})\r\nPM2.5:{9}",weather.city,weather.condition.temp,weather.condition.low,weather.condition.high,weather.condition.text,weather.condition.wind,weather.condition.humidity,weather.aqi != null ? weather.aqi.aqi : null,weather.aqi != null ? weather.aqi.info : null,weather.aqi != null ? weather.aqi.pm2_5 : null) : string.Format("{0}\r\n{1} / {2}~{3}\r\n{4}\r\n{5}\r\n湿度:{6}",weather.city,weather.condition.temp,weather.condition.low,weather.condition.high,weather.condition.text,weather.condition.wind,weather.condition.humidity);
                                           });
            }
        }

        private void SettingsClick(object sender,RoutedEventArgs e) {
            var window = new WeatherSettingsWindow { Owner = this };
            // A new fetch happens only when the confirmed area differs from the one stored before.
            window.Changed += changed => {
                                  if (changed)
                                      this.RefreshInfo();
                              };
            // Shown modelessly, and its Owner makes it count in OwnedWindows, which RefreshInfo
            // checks.
            window.Show();
        }

        /// <summary>
        /// A manual refresh that does not reset the 30-minute timer.
        /// </summary>
        private void RefreshClick(object sender,RoutedEventArgs e) {
            this.RefreshInfo();
        }
    }
}
