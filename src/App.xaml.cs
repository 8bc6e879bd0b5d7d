/*
 * Holds the program-wide state: server addresses built from the ServerUrl setting, the device
 * number kept in Settings, and the main window with its weather and calendar widgets. Startup
 * first hooks a handler that writes unhandled exceptions to an error report. A first argument of
 * "rand" only changes the wallpaper and shuts down. Otherwise the main window is shown before
 * anything else, then last run's reports are uploaded, the download queue is reloaded, the widgets
 * are reopened and the tray appears. On exit an unfinished download queue is saved. DownloadExe
 * streams a file into the temp folder on a BackgroundWorker and reports its progress.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using DorreTor.Api;
using DorreTor.Module;

namespace DorreTor
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 服务器接口（App.config 的 ServerUrl），init、index、analyze 是它的 ?a= 动作
        /// </summary>
        public static readonly string Api_initparam = ConfigurationManager.AppSettings["ServerUrl"] + "?a=initparam";
        /// <summary>
        /// A missing ServerUrl key gives null, and the concatenation then keeps only the query
        /// part, e.g. "?a=index".
        /// </summary>
        public static readonly string Api_index = ConfigurationManager.AppSettings["ServerUrl"] + "?a=index";
        public static readonly string Api_analyze = ConfigurationManager.AppSettings["ServerUrl"] + "?a=analyze";
        /// <summary>
        /// 出错报告（Error 在下次启动时上传）
        /// </summary>
        public static readonly string Api_error = ConfigurationManager.AppSettings["ServerUrl"] + "?a=error";

        public static readonly string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// 真正退出（Shutdown 之前设置），否则关闭主窗口只是隐藏到托盘
        /// </summary>
        public static bool exit;

        /// <summary>
        /// Root and NavigationWindow are built on this cast of Application.Current.
        /// </summary>
        public static App CurrentApp
        {
            get { return (App)Current; }
        }

        /// <summary>
        /// 主窗口
        /// </summary>
        public static MainWindow Root
        {
            // Null until ShowMain creates the window, so Root and NavigationWindow must not be
            // used earlier; NavigationWindow would then throw a NullReferenceException.
            get { return CurrentApp.MainWindow; }
        }

        /// <summary>
        /// 主窗口的页面框架
        /// </summary>
        public static Frame NavigationWindow
        {
            get { return Root.frame1; }
        }

        /// <summary>
        /// 服务器分配的设备号，保存下来供下次启动时发送
        /// </summary>
        public static long DeviceId
        {
            // 0 is the fallback value passed in.
            get { return Settings.Get<long>("device_id", 0); }
            set { Settings.Set<long>("device_id", value); }
        }

        /// <summary>
        /// Assigned from outside; CategoriesViewModel calls Api.GetBrowse in its constructor, so
        /// Api must be set before that page is built.
        /// </summary>
        public ApiInit ApiInit { get; set; }
        public ApiRoot Api { get; set; }
        public ApiHome ApiHome { get; set; }

        /// <summary>
        /// Non-null exactly while the widget is open: the Closed handlers in ToggleWeather and
        /// ToggleCalendar reset them to null.
        /// </summary>
        public WeatherWindow Weather { get; private set; }
        public CalendarWindow Calendar { get; private set; }

        public bool IsEvritraMode { get; set; }

        public int adCount;
        public int adPower = 1;

        /// <summary>
        /// WebPLibrary.dll 所在的目录
        /// </summary>
        public string DllPath
        {
            get { return Folder.CurrentFolder; }
        }

        /// <summary>
        /// Hides Application.MainWindow with a typed version; "as" yields null when no window is
        /// set, which is what ShowMain tests.
        /// </summary>
        public new MainWindow MainWindow
        {
            get { return base.MainWindow as MainWindow; }
            set { base.MainWindow = value; }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // 未处理的异常写成出错报告，下次启动时由 Error 上传
            this.DispatcherUnhandledException += (s, a) =>
            {
                // The handler swallows its own failures. It does not set a.Handled, so the
                // exception still takes its usual course after the report is written.
                try
                {
                    ErrorInfomation.WriteToTempFile(Api_error, Common.GetUUID(), version, a.Exception.ToString());
                }
                catch { }
            };

            // 桌面快捷方式“快速更换壁纸”：换一张就退出
            if (e.Args.Length > 0 && "rand".Equals(e.Args[0], StringComparison.OrdinalIgnoreCase))
            {
                // No window is opened on this path, so the process keeps running until the
                // callback calls Shutdown.
                Wallpaper.SetWallpaperRandomAsync(delegate(bool succeeded, string error)
                {
                    if (!succeeded)
                    {
                        MessageBox.Show(error, "爱壁纸");
                    }
                    // Set before Shutdown so that code checking it during shutdown treats this as
                    // a real exit.
                    exit = true;
                    this.Shutdown();
                }, null);
                return;
            }

            // 其他窗口之前先设主窗口
            this.ShowMain();

            // 上传上次的出错报告，完成后自己关闭
            new Error();

            // 上次退出时没下完的接着下载
            HttpDownloader.Current.Load();

            // Both widgets are null at startup, so each toggle here opens its window.
            if (RegistryHelper.IsShowWeather)
            {
                this.ToggleWeather();
            }
            if (RegistryHelper.IsShowCalendar)
            {
                this.ToggleCalendar();
            }

            // 托盘（在挂件之后：菜单的“显示日历/天气”按挂件是否已打开来勾选）
            new Auto().Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // 没下完的保存起来，下次启动接着下载（窗口此时已关闭；只换壁纸的 rand 启动没有下载队列，不覆盖保存的队列）
            if (HttpDownloader.Current.IsTasking)
            {
                HttpDownloader.Current.Save();
            }
            base.OnExit(e);
        }

        /// <summary>
        /// 显示主窗口
        /// </summary>
        public void ShowMain()
        {
            // The window is created and navigated to Welcome only once; later calls show the same,
            // possibly hidden, window again, restore it from minimized and bring it to the front.
            if (this.MainWindow == null)
            {
                this.MainWindow = new MainWindow();
                this.MainWindow.frame1.Navigate(new Welcome());
            }
            this.MainWindow.Show();
            if (this.MainWindow.WindowState == WindowState.Minimized)
            {
                this.MainWindow.WindowState = WindowState.Normal;
            }
            this.MainWindow.Activate();
        }

        public void ToggleWeather()
        {
            // A widget the user closed resets the property through Closed, so the next toggle
            // opens a new one instead of closing.
            if (this.Weather == null)
            {
                this.Weather = new WeatherWindow();
                this.Weather.Closed += (s, e) => { this.Weather = null; };
                this.Weather.Show();
            }
            else
            {
                this.Weather.Close();
            }
        }

        public void ToggleCalendar()
        {
            if (this.Calendar == null)
            {
                this.Calendar = new CalendarWindow();
                this.Calendar.Closed += (s, e) => { this.Calendar = null; };
                this.Calendar.Show();
            }
            else
            {
                this.Calendar.Close();
            }
        }

        /// <summary>
        /// 下载文件到临时目录，完成时 e.Result 是文件路径
        /// </summary>
        public BackgroundWorker DownloadExe(string url, ProgressChangedEventHandler progress, RunWorkerCompletedEventHandler completed)
        {
            var worker = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            worker.DoWork += (s, e) =>
            {
                var file = Path.Combine(Folder.TempFolder, Path.GetFileName(new Uri(url).LocalPath));
                using (var response = Http.Create(url).GetResponse())
                using (var input = response.GetResponseStream())
                using (var output = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                    var buffer = new byte[8192];
                    // ContentLength is -1 when the server sends no length; then no progress is
                    // reported. total * 100 is computed as a long, so large files do not overflow,
                    // e.g. 4096 of 8192 bytes reports 50.
                    long length = response.ContentLength, total = 0;
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Cancellation is checked once per 8 KB chunk. The break leaves the using
                        // blocks, closing the file before it is deleted below.
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            break;
                        }
                        output.Write(buffer, 0, read);
                        total += read;
                        if (length > 0)
                        {
                            worker.ReportProgress((int)(total * 100 / length));
                        }
                    }
                }
                // A cancelled download leaves no file behind; only a finished one is handed back
                // in e.Result.
                if (e.Cancel)
                {
                    File.Delete(file);
                }
                else
                {
                    e.Result = file;
                }
            };
            // Handlers are attached before RunWorkerAsync so that no event is missed. When started
            // from the UI thread, progress and completion are raised on that thread.
            if (progress != null)
            {
                worker.ProgressChanged += progress;
            }
            if (completed != null)
            {
                worker.RunWorkerCompleted += completed;
            }
            worker.RunWorkerAsync();
            // Returned so that the caller can cancel it.
            return worker;
        }
    }
}
