/*
 * Startup page that shows rotating tips and, when one exists, a server-supplied splash image from
 * the settings folder. It loads startup data as a chain of three GETs: init, then the index, then
 * home. All three use HttpComplate as the callback and are told apart by the KInit/KRoot/KHome tag
 * in args[0]. Each step stores its parsed result on App and starts the next request. Any failure
 * goes to Retry, which restarts from RequestInit or shuts the app down. When home data arrives,
 * the page navigates to WelcomeAd or MainPage. If the splash carried a number, it plays the
 * ShowNumber animation first, and a tap then opens MainPage with that number. Go stops both timers
 * before any navigation.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using DorreTor.Module;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Windows.Media.Animation;
using System.Management;
using System.Globalization;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace DorreTor {
    public partial class Welcome : Page {
        string UUID = DorreTor.Module.Common.GetUUID();
        string channel = DorreTor.Module.Common.GetChannel();
        Size disp = DorreTor.Module.Common.GetDisplaySize();

        /// <summary>
        /// This is the interval between tip changes.
        /// </summary>
        const int waitSecond = 3;
        /// <summary>
        /// These tags are passed with each request and come back in args[0], so HttpComplate knows
        /// which step answered.
        /// </summary>
        const int KInit = 4098;
        const int KRoot = 4099;
        const int KHome = 4100;
        
        long mCustomBackgroundTime;
        string[] tips = new string[] { 
            "搜索？在标签里了搜搜你想要的标签",
            "壁纸挑花眼了？试试手气！数万张高清壁纸为您随机推荐",
            "界面背景图可以自由更换,什么你不知道么？去设置里看看",
            "自动更换壁纸，部分安全软件会弹出警告，请放心使用",
            "锁屏壁纸设置时需要您有管理员权限",
            "壁纸下载路径在设置里，点击可以直接打开文件夹",
            "我们还有 Android、iPhone、iPad、WP7、WP8、Mac 版客户端，欢迎使用",
            "每日，排行，专题，分类都在浏览里",
            "微博互动可以 @爱壁纸 ",
            "图片预览里点击“←”“→”键可以预览上一张下一张",
            "双击桌面可以隐藏桌面图标，这个可以有：）试试吧",
            "可以自定义导入图片"
            
        };
        int tipindex;

        public Welcome() {
            InitializeComponent();
            // The starting tip is random, seeded from the clock.
            this.tipindex = new Random((int)DateTime.Now.Ticks).Next(this.tips.Length);
            txMessage.Text = this.tips[this.tipindex];
            // Each tick moves to the next tip and wraps after the last one. With 12 tips, index 11
            // goes back to 0.
            mTipTimer = Common.RunDelay(delegate() {
                this.tipindex++;
                if (this.tipindex >= this.tips.Length) this.tipindex = 0;
                this.txMessage.Text = this.tips[this.tipindex];
            }, TimeSpan.FromSeconds(waitSecond), false);
            // File names here have five comma-separated fields: [0] start and [1] end in seconds
            // since 1970 (UTC), [3] "w" for WebP, and [4] the number later passed to MainPage.
            DirectoryInfo di = new DirectoryInfo(System.IO.Path.Combine(Folder.SettingsFolder, "welcome"));
            if (di.Exists)
            {
                bool noSplash = true;
                DateTime start = new DateTime(1970, 1, 1);
                // Ticks are 100 ns, so dividing by 10,000,000 gives seconds. The server's times
                // are UTC, so UTC is used.
                long now = (DateTime.UtcNow.Ticks - start.Ticks) / 10000000;
                FileInfo[] files = di.GetFiles();
                foreach (FileInfo fi in files) {
                    try {
                        string[] names = fi.Name.Split(',');
                        // Files with the wrong number of fields are deleted. A file whose times
                        // don't parse throws into the outer catch and is kept.
                        if (names.Length != 5)
                        {
                            fi.Delete();
                            continue;
                        }
                        // For example, a file named "100,200,x,w,7" read when now is 150 is
                        // decoded as WebP, and mNumber becomes "7".
                        long sTime = long.Parse(names[0]);
                        long eTime = long.Parse(names[1]);
                        // Only the first file in the window is shown; both bounds are exclusive.
                        // If decoding fails, noSplash stays true and the next file is tried.
                        if (noSplash && now > sTime && now < eTime) {
                            using (FileStream fs = new FileStream(fi.FullName, FileMode.Open)) {
                                try {
                                    BitmapSource source = null;
                                    if (names[3] == "w")
                                    {
                                        source = DorreTor.Module.WebP.Get(fs);
                                    }
                                    else
                                    {
                                        using (Stream ms = DorreTor.Module.Common.ConvertStreamToMemory(fs))
                                        {
                                            BitmapImage img = new BitmapImage();
                                            img.BeginInit();
                                            // OnLoad decodes the whole image at EndInit, so the
                                            // memory stream can be disposed right after.
                                            img.CacheOption = BitmapCacheOption.OnLoad;
                                            img.StreamSource = ms;
                                            img.EndInit();
                                            source = img;
                                        }
                                    }
                                    // Freezing makes the bitmap read-only so the brush can use it
                                    // from any thread.
                                    source.Freeze();
                                    ImageBrush b = new ImageBrush(source);
                                    b.Stretch = Stretch.UniformToFill;
                                    this.root.Background = b;
                                    noSplash = false;
                                    mNumber = names[4];
                                }
                                catch (Exception) { }
                            }
                        }
                        // Expired files are removed whether or not they were shown. A file whose
                        // end time equals now is neither shown nor deleted.
                        if (now > eTime) fi.Delete();
                    } catch { }
                }
                // The logo is hidden only when a splash image was actually set.
                if (!noSplash) {
                    mCustomBackgroundTime = DateTime.Now.Ticks;
                    this.logo.Visibility = Visibility.Hidden;
                }
            }
            RequestInit();
        }
        [Obsolete]
        void SetMessage(string message) {
            this.Dispatcher.BeginInvoke(new Action<string>(delegate(string msg) {
                this.txMessage.Text = msg;
            }), message);
        }
        T parseJson<T>(WebResponse response) {
            if (response != null)
            {
                using (Stream stream = response.GetResponseStream())
                {
                    var ser = new DataContractJsonSerializer(typeof(T));
                    return (T)ser.ReadObject(stream);
                }
            }
            else { return default(T); }
        }
        /// <summary>
        /// The init URL carries the screen size both as screen_* and as bizhi_*, plus the uuid,
        /// channel, version and the stored App.DeviceId. On a retry, that id is whatever an earlier
        /// init returned.
        /// </summary>
        void RequestInit() {
            StringBuilder initUrl = new StringBuilder(App.Api_initparam);
            int w = (int)this.disp.Width,
                h = (int)this.disp.Height;
            String manufacturer = "", brand = "", model = "";
            try
            {
                // The manufacturer comes from WMI. If there are several enclosures, the last one
                // wins. Any WMI error is ignored and leaves the value as it was set above.
                using (ManagementClass enclosureClass = new ManagementClass("Win32_SystemEnclosure"))
                using (ManagementObjectCollection enclosures = enclosureClass.GetInstances())
                {
                    foreach (ManagementObject mo in enclosures)
                    {
                        manufacturer = mo["Manufacturer"].ToString();
                    }
                }
            }
            catch { }
            
            // The code appends "&" if the base URL already has a query string, otherwise "?".
            if (App.Api_initparam.IndexOf("?") >= 0) initUrl.Append("&"); else initUrl.Append("?");
            initUrl.Append("os=").Append(Uri.EscapeDataString("windows"));
            // The OS version string is escaped because it contains spaces.
            initUrl.Append("&os_version=").Append(Uri.EscapeDataString(Environment.OSVersion.ToString()));
            initUrl.Append("&screen_width=").Append(w);
            initUrl.Append("&screen_height=").Append(h);
            initUrl.Append("&bizhi_width=").Append(w);
            initUrl.Append("&bizhi_height=").Append(h);
            initUrl.Append("&uuid=").Append(this.UUID);
            initUrl.Append("&channel=").Append(this.channel);
            initUrl.Append("&user_id=").Append(0);
            initUrl.Append("&version=").Append(App.version);
            initUrl.Append("&version_code=").Append(33);
            initUrl.Append("&client_id=").Append("1004");
            initUrl.Append("&platform=").Append(Uri.EscapeDataString("windows"));
            initUrl.Append("&brand=").Append(Uri.EscapeDataString(brand));
            initUrl.Append("&model=").Append(Uri.EscapeDataString(model));
            initUrl.Append("&manufacturer=").Append(Uri.EscapeDataString(manufacturer));
            initUrl.Append("&os_apilevel=0");
            initUrl.Append("&imei=");
            initUrl.Append("&device_id=").Append(App.DeviceId);
            
            Http.GetAsync(initUrl.ToString(), this.HttpComplate, KInit);
        }
        void HttpComplate(string json, object[] args) {
            int w = (int)this.disp.Width,
                h = (int)this.disp.Height;
            switch ((int)args[0])
            {
                case KInit:
                    App.CurrentApp.ApiInit = Module.JsonParser.Parse<DorreTor.Api.ApiInit>(json);
                    // A missing answer, or a device_id of zero or less, counts as failure.
                    if (App.CurrentApp.ApiInit != null && App.CurrentApp.ApiInit.device_id > 0)
                    {
                        // The server-assigned id is kept on App, so this request, later requests
                        // and any retried init all send it.
                        App.DeviceId = App.CurrentApp.ApiInit.device_id;
                        StringBuilder indexUrl = new StringBuilder(App.Api_index);
                        if (App.Api_index.IndexOf("?") >= 0) indexUrl.Append("&"); else indexUrl.Append("?");
                        indexUrl.Append("model_id=").Append(App.CurrentApp.ApiInit.model_id);
                        indexUrl.Append("&width=").Append(w);
                        indexUrl.Append("&height=").Append(h);
                        indexUrl.Append("&client_id=").Append("1004");
                        indexUrl.Append("&channel=").Append(this.channel);
                        indexUrl.Append("&uuid=").Append(this.UUID);
                        indexUrl.Append("&screen_width=").Append(w);
                        indexUrl.Append("&screen_height=").Append(h);
                        // Here the wallpaper size comes from the init answer, not from the screen.
                        indexUrl.Append("&bizhi_width=").Append(App.CurrentApp.ApiInit.bizhi_width);
                        indexUrl.Append("&bizhi_height=").Append(App.CurrentApp.ApiInit.bizhi_height);
                        indexUrl.Append("&language=").Append(CultureInfo.CurrentUICulture.Name);
                        indexUrl.Append("&version_code=").Append(33);
                        indexUrl.Append("&runtime_version=").Append(Uri.EscapeUriString(Environment.Version.ToString()));
                        indexUrl.Append("&os_version=").Append(Uri.EscapeUriString(Environment.OSVersion.Version.ToString()));
                        indexUrl.Append("&device_id=").Append(App.DeviceId);
                        Http.GetAsync(indexUrl.ToString(), this.HttpComplate, KRoot);
                    }
                    else
                    {
                        this.Retry("请求初始化数据失败", null);
                    }
                    break;
                case KRoot:
                    App.CurrentApp.Api = Module.JsonParser.Parse<DorreTor.Api.ApiRoot>(json);
                    if (App.CurrentApp.Api != null)
                    {
                        // The auto-wallpaper URL is saved to settings under "autochange.url"
                        // before the home request starts.
                        Module.Settings.Set<string>("autochange.url", App.CurrentApp.Api.more.auto_wallpaper);
                        Http.GetAsync(App.CurrentApp.Api.home, this.HttpComplate, KHome);
                    }
                    else
                    {
                        this.Retry("请求首页数据失败");
                    }
                    break;
                case KHome:
                    // A home answer that doesn't parse restarts the chain like the other steps;
                    // MainPage needs it.
                    App.CurrentApp.ApiHome = Module.JsonParser.Parse<DorreTor.Api.ApiHome>(json);
                    if (App.CurrentApp.ApiHome == null)
                    {
                        this.Retry("请求首页数据失败");
                        break;
                    }
                    // Navigation and UI changes are posted to the dispatcher.
                    this.Dispatcher.BeginInvoke(new Action(delegate() {
                        if (String.IsNullOrEmpty(this.mNumber)) {
                            // WelcomeAd.Set() without a panel only checks whether an ad is due. It
                            // doesn't draw or report a view. WelcomeAd then does that itself.
                            if (DorreTor.WelcomeAd.Set() != null) this.Go(new WelcomeAd());
                            else this.Go(new DorreTor.MainPage());
                        }
                        else
                        {
                            // The tips, progress and message are hidden while ShowNumber plays.
                            // After 2 seconds MainPage opens without the number unless Tap came
                            // first.
                            this.mTipTimer.Stop();
                            this.progress.Visibility = Visibility.Collapsed;
                            this.txMessage.Visibility = Visibility.Collapsed;
                            Storyboard sb = (Storyboard)this.root.FindResource("ShowNumber");
                            sb.Begin(this.root);
                            this.mTimer = Common.RunDelay(delegate() {
                                this.Go(new DorreTor.MainPage());
                            }, TimeSpan.FromSeconds(2), true);
                        }
                    })); break;
            }
        }
        /// <summary>
        /// Both timers are stopped so neither can fire after navigation, for example the 2-second
        /// timer navigating a second time.
        /// </summary>
        void Go(Page page) {
            if (this.mTimer != null) this.mTimer.Stop();
            if (this.mTipTimer != null) mTipTimer.Stop();
            this.NavigationService.Navigate(page);
        }
        /// <summary>
        /// Yes restarts the whole chain from init, not just the failed step. The clipboard offer
        /// appears only when exception text is given. No sets App.exit and shuts down with exit
        /// code 0.
        /// </summary>
        void Retry(String message, string exception = null) {
            this.Dispatcher.BeginInvoke(new Action(delegate() {
                if (MessageBox.Show(message + "，如果网络正常，请务必检查防火墙设置，要重新请求数据吗？", "出错了，要重试吗？", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    RequestInit();
                }
                else {
                    if (!string.IsNullOrEmpty(exception)) {
                        if (MessageBox.Show("您可以将出错信息复制到剪切板反馈给我们，帮助我们改进程序。", "复制出错信息", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                            try {
                                System.Windows.Forms.Clipboard.SetText(message + "\r\n" + exception);
                                MessageBox.Show("出错信息成功复制到剪切板了。");
                            }catch{}
                        }
                    }
                    App.exit = true;
                    App.CurrentApp.Shutdown(0);
                }
            }));
        }

        DispatcherTimer mTimer;
        DispatcherTimer mTipTimer;
        string mNumber;
        /// <summary>
        /// This navigates straight to MainPage, and Go stops any pending timers first.
        /// </summary>
        private void GoApp(object sender, RoutedEventArgs e) {
            this.Go(new DorreTor.MainPage());
        }

        /// <summary>
        /// This works only while a splash number is set and home data has loaded. It opens MainPage
        /// with that number.
        /// </summary>
        private void Tap(object sender, MouseButtonEventArgs e) {
            if (!String.IsNullOrEmpty(this.mNumber) && DorreTor.App.CurrentApp.ApiHome != null)
            {
                this.Go(new DorreTor.MainPage(this.mNumber));
            }
        }
    }
}
