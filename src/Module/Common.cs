/*
 * Shared static helpers for a WPF desktop client: colour conversion, stream and file copying,
 * image download and JPEG conversion, timing helpers, process and shell utilities, and reporting
 * of device details to remote endpoints. GetUUID and GetChannel persist their values in the
 * registry through RegistryHelper, so later runs get the same values once they are first written.
 * All file and memory copies go through ConvertStreamToStream. SaveImageFromUrl and Delay marshal
 * their callbacks to the application dispatcher, but CreateShortCut runs its callback on a worker
 * thread. Many helpers swallow exceptions and report failure as false or null instead.
 */
#region using

using DorreTor.Api;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WinForms = System.Windows.Forms;
using System.Reflection;
using DorreTor.Properties;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using System.Resources;

#endregion using

namespace DorreTor.Module
{
    /// <summary>
    /// 公共模块
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// 判断HTTP请求地址的正则
        /// </summary>
        private static readonly Regex RegHttp = new Regex("^https{0,1}://", RegexOptions.IgnoreCase);

        #region hsv转换rgb

        /// <summary>
        /// HSV转RGB
        /// </summary>
        /// <param name="h"></param>
        /// <param name="s"></param>
        /// <param name="v"></param>
        /// <returns></returns>
        public static System.Windows.Media.Color hsvToRgb(double h, double s, double v)
        {
            // Inputs are clamped to hue 0–360 and saturation and value 0–100 before scaling, so
            // out-of-range values give the nearest edge colour instead of bad bytes.
            h = Math.Max(0, Math.Min(360, h));
            s = Math.Max(0, Math.Min(100, s));
            v = Math.Max(0, Math.Min(100, v));
            s /= 100.0;
            v /= 100.0;
            // Zero saturation is a grey, with all three channels equal to the value; e.g. v=50
            // gives (128,128,128), because Math.Round(127.5) rounds to even.
            if (s == 0)
            {
                return System.Windows.Media.Color.FromArgb(byte.MaxValue, (byte)Math.Round(v * 255), (byte)Math.Round(v * 255), (byte)Math.Round(v * 255));
            }
            // The hue becomes a sector index 0–6 plus a fraction f within the sector. p, q and t
            // are the falling and rising channel levels that the switch places per sector.
            h /= 60.0;
            double floor = Math.Floor(h);
            double f = h - floor;
            double p = v * (1 - s);
            double q = v * (1 - s * f);
            double t = v * (1 - s * (1 - f));
            double red;
            double green;
            double blue;
            // Hue 360 is sector 6, the same as sector 0 (red).
            switch ((int)floor % 6)
            {
                // Example: h=30, s=100, v=100 gives sector 0 and f=0.5, so p=0 and t=0.5, which
                // yields (255,128,0).
                case 0:
                    red = v;
                    green = t;
                    blue = p;
                    break;
                case 1:
                    red = q;
                    green = v;
                    blue = p;
                    break;
                // Example: h=120 gives sector 2 and f=0, so p=0, v=1 and t=0, which is pure green
                // (0,255,0).
                case 2:
                    red = p;
                    green = v;
                    blue = t;
                    break;
                case 3:
                    red = p;
                    green = q;
                    blue = v;
                    break;
                case 4:
                    red = t;
                    green = p;
                    blue = v;
                    break;
                // Only sector 5 (300–360 degrees, magenta back toward red) reaches here, because
                // the modulo keeps the index in 0–5.
                default:
                    red = v;
                    green = p;
                    blue = q;
                    break;
            }

            return System.Windows.Media.Color.FromArgb(byte.MaxValue, (byte)Math.Round(red * 255), (byte)Math.Round(green * 255), (byte)Math.Round(blue * 255));
        }

        #endregion hsv转换rgb

        #region ConvertStreamToFile

        /// <summary>
        /// 将流中的数据写入文件
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="file"></param>
        /// <param name="cover"></param>
        /// <returns>是否成功</returns>
        public static bool ConvertStreamToFile(Stream stream, string file, bool cover = true)
        {
            // An existing file is kept only when cover is false. Otherwise FileMode.Create
            // truncates it. Stream or IO errors are not caught and reach the caller.
            if (File.Exists(file) && !cover)
            {
                return false;
            }

            using (FileStream writer = new FileStream(file, FileMode.Create))
            {
                Common.ConvertStreamToStream(stream, writer);
            }

            return true;
        }

        #endregion ConvertStreamToFile

        #region ConvertFileToMemory

        /// <summary>
        /// Loads the whole file into a new MemoryStream that is rewound to position 0. The file
        /// handle is closed before returning, and the caller owns the memory stream. Returns null
        /// when the file does not exist.
        /// </summary>
        public static Stream ConvertFileToMemory(string file)
        {
            if (File.Exists(file))
            {
                using (FileStream reader = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    return ConvertStreamToMemory(reader);
                }
            }

            return null;
        }

        #endregion ConvertFileToMemory

        #region ReaderToWriter

        /// <summary>
        /// 将流中的数据写入另一个流
        /// </summary>
        /// <param name="stream"></param>
        public static Stream ConvertStreamToMemory(Stream stream)
        {
            // Copies from the source's current position to its end. The result is rewound so the
            // caller can read it from the start right away.
            MemoryStream writer = new MemoryStream();
            Common.ConvertStreamToStream(stream, writer);
            writer.Seek(0, SeekOrigin.Begin);
            return writer;
        }

        /// <summary>
        /// 将流中的数据写入另一个流
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        /// <returns>位移</returns>
        public static int ConvertStreamToStream(Stream src, Stream dst)
        {
            // Copies in 8 KB chunks until Read returns 0. It returns the total number of bytes
            // copied. dst is left positioned after the written data and is not flushed or rewound.
            var count = 0;
            var bytes = new byte[8192];
            var read = 0;

            while ((read = src.Read(bytes, 0, bytes.Length)) > 0)
            {
                dst.Write(bytes, 0, read);
                count += read;
            }

            return count;
        }

        #endregion ReaderToWriter

        #region UUID

        public static string GetUUID()
        {
            // The first call generates a GUID without dashes (32 hex characters) and stores it.
            // Every later call returns that stored value, so the id stays stable across runs.
            String UUID = (string)RegistryHelper.Get("UUID", null);
            if (UUID == null)
            {
                UUID = System.Guid.NewGuid().ToString().Replace("-", "");
                RegistryHelper.Set("UUID", UUID);
            }

            return UUID;
        }

        #endregion UUID

        #region 通道号

        public static String GetChannel()
        {
            // The default channel is written to the registry only when none is stored. The mode
            // override below replaces the returned value but is never persisted.
            var channel = (string)RegistryHelper.Get("Channel", null);
            if (channel == null)
            {
                channel = "30001";
                RegistryHelper.Set("Channel", channel);
            }

            // When this mode is on, every caller gets the alternate channel, even if a different
            // value is stored.
            if (App.CurrentApp.IsEvritraMode)
                channel = "30002";

            return channel;
        }

        #endregion 通道号

        #region DisplaySize

        /// <summary>
        /// 获取分辨率，会返回主显示屏的分辨率
        /// </summary>
        /// <returns></returns>
        public static System.Windows.Size GetDisplaySize()
        {
            // Only the primary screen's pixel bounds are used. Secondary monitors are ignored.
            var r = WinForms.Screen.PrimaryScreen.Bounds;
            return new System.Windows.Size(r.Width, r.Height);
        }

        #endregion DisplaySize

        #region SetTheme

        public static void SetTheme()
        {
        }

        #endregion SetTheme

        #region CalculateNextTime

        /// <summary>
        /// Steps forward from midnight of now's date in multiples of second until it reaches or
        /// passes now. Example: now 10:07:30 with second=600 gives 10:10:00, and now exactly at
        /// midnight returns midnight. It expects a positive interval, because the loop never
        /// advances otherwise.
        /// </summary>
        public static DateTime CalculateNextTime(DateTime now, int second)
        {
            DateTime next = now.Date;
            while (next < now)
            {
                next = next.AddSeconds(second);
            }
            return next;
        }

        public static DateTime CalculateNextTime(int second)
        {
            return CalculateNextTime(DateTime.Now, second);
        }

        /// <summary>
        /// Returns how many seconds to wait until the next slot boundary. For intervals of an hour
        /// or more, the slot grid is anchored on the stored last auto-change time instead of now.
        /// </summary>
        public static double CalculateNextTimeTotalSeconds(int second)
        {
            var now = DateTime.Now;
            // Example: second=3600 and last change at 09:20 gives next=10:00. At 09:45 that is 900
            // seconds. At 10:30 the gap is negative, so the fallback below applies.
            if (second >= 3600)
                now = new DateTime(RegistryHelper.LastAutoChangedTime);

            DateTime next = CalculateNextTime(now, second);
            var gap = next - DateTime.Now;
            // A slot already in the past, or exactly now, gives a 5-second wait instead of zero or
            // a negative value.
            if (gap.Ticks > 0)
                return gap.TotalSeconds;
            else
                return 5;
        }

        #endregion CalculateNextTime

        #region 请求统计

        public static void RequestAnalyze()
        {
            // Parameters are joined with '&' when the base address already has a query string, and
            // with '?' otherwise.
            StringBuilder api = new StringBuilder(App.Api_analyze);
            api.Append((App.Api_analyze.IndexOf("?") >= 0 ? "&" : "?"));
            string brand = "";
            string model = "";
            string manufacturer = "";

            // Get manufacturer
            try
            {
                // Each enclosure instance overwrites manufacturer, so the last one returned by WMI
                // wins. Any WMI failure is ignored and leaves it empty.
                ManagementClass management = new ManagementClass("Win32_SystemEnclosure");
                ManagementObjectCollection enclosures = management.GetInstances();
                foreach (ManagementObject mo in enclosures)
                {
                    manufacturer = mo["Manufacturer"].ToString();
                }
            }
            catch { }
            {
                // This block is a plain scope after the catch, so the report is always built and
                // sent, even when the WMI query failed.
                var display = Common.GetDisplaySize();
                api.Append("version=").Append(App.version);
                api.Append("&client_id=").Append("1004");
                api.Append("&platform=").Append(Uri.EscapeDataString("windows"));
                api.Append("&uuid=").Append(GetUUID());
                api.Append("&channel=").Append(GetChannel());
                api.Append("&brand=").Append(Uri.EscapeDataString(brand));
                api.Append("&model=").Append(Uri.EscapeDataString(model));
                api.Append("&manufacturer=").Append(Uri.EscapeDataString(manufacturer));
                api.Append("&os=").Append("windows");
                api.Append("&os_version=").Append(Environment.OSVersion.Version);
                api.Append("&os_apilevel=0");
                api.Append("&screen_width=").Append((int)display.Width);
                api.Append("&screen_height=").Append((int)display.Height);
                api.Append("&imei=");
                api.Append("&device_id=").Append(App.DeviceId);

                // The response is ignored. The report is fire-and-forget.
                Http.GetAsync(api.ToString(),
                    (json) =>
                    {
                    });
            }
        }

        #endregion 请求统计

        #region CreateShortCut

        public static void CreateShortCut(bool isrand = false, Action<bool> action = null)
        {
            try
            {
                // Builds a script for one of two desktop shortcuts. The random variant passes the
                // "rand" argument and a different hotkey, and both variants use the current folder
                // as the working directory.
                var vbs = CreateVbs(isrand ? "快速更换壁纸" : "爱壁纸", Assembly.GetExecutingAssembly().Location,
                    isrand ? "rand" : string.Empty, Folder.CurrentFolder,
                    isrand ? "CTRL+SHIFT+ALT+A" : "CTRL+SHIFT+ALT+L");
                var tempFile = Path.Combine(Folder.TempFolder, "temp.vbs");
                WriteToTemp(vbs, tempFile);
                // The script runs on a background task. The callback below therefore runs off the
                // UI thread, and only after the script exits or the 3-second wait ends.
                RunProcess(tempFile, () =>
                {
                    // With no callback the temporary script is never deleted, because ClearTemp is
                    // reached only through the callback path.
                    if (action == null) return;
                    var linkFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                        string.Format("{0}.lnk", isrand ? "快速更换壁纸" : "爱壁纸"));
                    // Success is judged only by whether the .lnk file now exists on the desktop. A
                    // script still running past the wait reports false.
                    action(File.Exists(linkFile));
                    ClearTemp();
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Produces a script that uses WScript.Shell to create and save a desktop shortcut. Each
        /// value is placed between double quotes as a literal string.
        /// </summary>
        private static string CreateVbs(string title, string exe, string args, string folder, string hotkey)
        {
            StringBuilder vbs = new StringBuilder();
            vbs.AppendLine("set WshShell = WScript.CreateObject(\"WScript.Shell\")");
            vbs.AppendLine("strDesktop = WshShell.SpecialFolders(\"Desktop\")");
            vbs.AppendLine(string.Format("set oShellLink = WshShell.CreateShortcut(strDesktop & \"\\{0}.lnk\")", title));
            vbs.AppendLine(string.Format("oShellLink.TargetPath = \"{0}\"", exe));
            vbs.AppendLine(string.Format("oShellLink.Arguments = \"{0}\"", args));
            vbs.AppendLine("oShellLink.WindowStyle = 1");
            vbs.AppendLine(string.Format("oShellLink.Hotkey = \"{0}\"", hotkey));
            vbs.AppendLine(string.Format("oShellLink.Description = \"{0}\"", title));
            vbs.AppendLine(string.Format("oShellLink.WorkingDirectory = \"{0}\"", folder));
            vbs.AppendLine("oShellLink.Save");
            return vbs.ToString();
        }

        private static void WriteToTemp(string vbs, string file)
        {
            if (string.IsNullOrEmpty(vbs)) return;
            var tempFile = Path.Combine(Folder.TempFolder, "temp.vbs");
            // The script is always written to temp.vbs in the temporary folder, and any existing
            // copy is replaced.
            var fs = new FileStream(tempFile, FileMode.Create, FileAccess.Write);
            try
            {
                var byteVbs = new UnicodeEncoding().GetBytes(vbs);
                // The script host reads a script as UTF-16 only after its byte order mark.
                fs.Write(new UnicodeEncoding().GetPreamble(), 0, 2);
                fs.Write(byteVbs, 0, byteVbs.Length);
                fs.Flush();
                fs.Close();
            }
            finally
            {
                // The finally block releases the handle even when a write throws. Dispose after
                // Close has no further effect.
                fs.Dispose();
            }
        }

        private static void RunProcess(string tempFile, Action action = null)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (File.Exists(tempFile))
                    {
                        // Starting a .vbs path relies on shell execution to hand the file to the
                        // registered script host. Start can return null, so the result is checked
                        // before waiting.
                        var process = Process.Start(tempFile);
                        // The wait is capped at 3 seconds so a stuck script cannot block the
                        // callback forever.
                        if (process != null) process.WaitForExit(3000);
                    }
                }
                catch { }
                // The callback runs even when starting the script failed, because the exception is
                // swallowed above.
                if (action != null) action();
            });
        }

        private static void ClearTemp()
        {
            // File.Delete does not throw when the file is already gone, but it can throw if the
            // file is still locked by the script host.
            File.Delete(Path.Combine(Folder.TempFolder, "temp.vbs"));
        }

        #endregion CreateShortCut

        #region FindChildOfType

        /// <summary>
        /// Breadth-first search of the visual tree. The root itself is checked first, then each
        /// level's children from last index to first, so a match nearest the root wins. Returns
        /// null if nothing matches.
        /// </summary>
        public static T FindChildOfType<T>(DependencyObject root) where T : class
        {
            T ret = root as T;
            if (ret != null)
                return ret;

            var queue = new System.Collections.Generic.Queue<DependencyObject>();
            queue.Enqueue(root);
            while (0 < queue.Count)
            {
                DependencyObject current = queue.Dequeue();
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = count - 1; 0 <= i; i--)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is T)
                        return child as T;

                    queue.Enqueue(child);
                }
            }
            return null;
        }

        #endregion FindChildOfType

        #region Divisor

        /// <summary>
        /// 求最大公约数
        /// </summary>
        /// <param name="m"></param>
        /// <param name="n"></param>
        /// <returns></returns>
        public static int Divisor(int m, int n)
        {
            // Euclid's algorithm. Example: (1920,1080) passes through remainders 840, 240 and 120,
            // then 240 % 120 is 0, so it returns 120. n must be nonzero, or the modulo throws
            // DivideByZeroException.
            int t;
            while ((m % n) != 0)
            {
                t = m % n;
                m = n;
                n = t;
            }
            return n;
        }

        /// <summary>
        /// 求最大公约数
        /// </summary>
        /// <param name="m"></param>
        /// <param name="n"></param>
        /// <returns></returns>
        public static int AspectRatioDivisor(int m, int n)
        {
            // Example: 1920x1200 has divisor 240, which reduces to 8:5. Halving it to 120 makes
            // the ratio read as 16:10 instead.
            var result = Divisor(m, n);
            if (m / result == 8 && n / result == 5)
                result /= 2;
            return result;
        }

        #endregion Divisor

        #region 判断是否自主进程

        public static System.Diagnostics.Process AutoProcess
        {
            get
            {
                // Looks at every process with the current executable's name, the current one
                // included.
                var processes = System.Diagnostics.Process.GetProcessesByName(
                System.Diagnostics.Process.GetCurrentProcess().ProcessName);

                foreach (var process in processes)
                {
                    // The first process whose main window title differs from the fixed application
                    // title is returned. A process with no main window has an empty title, so it
                    // also matches.
                    if (process.MainWindowTitle != "爱壁纸")
                    {
                        return process;
                    }
                }

                return null;
            }
        }

        #endregion 判断是否自主进程

        #region 是否管理员权限

        public static Boolean IsAdministrator
        {
            get
            {
                try
                {
                    // The check passes when the current user name appears anywhere in the command
                    // output. Any failure to run or read the command gives false.
                    String cmdInfo = runcmd("net localgroup administrators");
                    if (cmdInfo.IndexOf(Environment.UserName) >= 0)
                        return true;
                }
                catch { }

                return false;
            }
        }

        /// <summary>
        /// Runs the command through cmd /c with a hidden window. ReadToEnd blocks until the command
        /// closes its standard output.
        /// </summary>
        private static string runcmd(String command)
        {
            Process p = new Process();
            p.StartInfo.FileName = "cmd.exe";
            p.StartInfo.Arguments = "/c " + command;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            p.Start();

            // 获取cmd窗口的输出信息
            return p.StandardOutput.ReadToEnd();
        }

        #endregion 是否管理员权限

        #region MD5加密

        /// <summary>
        /// Extension method. The default "x2" format gives 32 lowercase hex characters, and "X2"
        /// gives uppercase. The string is hashed as UTF-8.
        /// </summary>
        public static string UserMd5(this string str, string format = "x2")
        {
            var result = new StringBuilder(32);
            byte[] buffer;
            using (MD5 md5 = MD5.Create())
            {
                buffer = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
            }
            foreach (var b in buffer)
            {
                result.Append(b.ToString(format));
            }
            return result.ToString();
        }

        #endregion MD5加密

        #region ExtractTools

        /// <summary>
        /// Replaces the file at path with the bytes of the named resource. Any failure is
        /// swallowed, so the caller gets no signal that the file is missing or incomplete.
        /// </summary>
        public static void ExtractTools(String tag, String path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                ResourceManager rm = new ResourceManager(typeof(DorreTor.Properties.Resources));
                byte[] bytes = (byte[])rm.GetObject(tag);
                using (FileStream fs = new FileStream(path, FileMode.Create))
                {
                    fs.Write(bytes, 0, bytes.Length);
                }
            }
            catch { }
        }

        #endregion ExtractTools

        #region Echo

        /// <summary>
        /// Returns true whenever the server sent a non-empty echo message, even if its type is
        /// neither toast nor alert and nothing is shown. Callers treat true as "already handled".
        /// </summary>
        public static bool Echo(ApiBase api)
        {
            try
            {
                if (api != null && api.echo_message != null)
                {
                    if (!string.IsNullOrEmpty(api.echo_message.data))
                    {
                        if (api.echo_message.type == ApiEcho.TYPE_TOAST)
                        {
                            App.Root.Toast("爱壁纸", api.echo_message.data);
                        }
                        else if (api.echo_message.type == ApiEcho.TYPE_ALERT)
                        {
                            MessageBox.Show(api.echo_message.data, "爱壁纸");
                        }

                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

        #endregion Echo

        #region RunDelay

        /// <summary>
        /// DispatcherTimer ticks on the dispatcher of the thread that calls this, so it should be
        /// called from the UI thread. The returned timer lets the caller stop a repeating run.
        /// </summary>
        public static System.Windows.Threading.DispatcherTimer RunDelay(Action act, TimeSpan span, bool once = true)
        {
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = span;
            timer.Tick += ((s, e) =>
            {
                // A one-shot timer is stopped before act runs, so the action never runs twice,
                // even if it throws or runs long.
                if (once)
                    timer.Stop();

                act();
            });
            timer.Start();

            return timer;
        }

        #endregion RunDelay

        #region   转换jpg格式的图片
        /// <summary>
        /// 转换jpg格式的图片
        /// </summary>
        /// <param name="src">来源</param>
        /// <param name="dst">目标</param>
        /// <returns>是否成功</returns>
        public static bool ConvertImageToJpeg(string src, string dst)
        {
            try
            {
                // Returns false when the format cannot be determined or on any error. JPEG input
                // is copied unchanged, and every other format is decoded and re-encoded.
                ImageInfo Info = ImageHelper.handle(src);
                if (Info != null)
                {
                    if (Info.format != ImageType.Jepg)
                    {
                        // WebP and other input (png, gif, bmp) is re-encoded as a JPEG at quality 92.
                        var bitmap = Info.format == ImageType.Webp ? WebP.Get(src) : BitmapFrame.Create(new Uri(src), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                        var encoder = new JpegBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(bitmap));
                        encoder.QualityLevel = 92;
                        using (FileStream stream = new FileStream(dst, FileMode.Create, FileAccess.Write))
                        {
                            encoder.Save(stream);
                        }

                        return true;
                    }
                    else if (Info.format == ImageType.Jepg)
                    {
                        // Overwrites dst if it exists.
                        File.Copy(src, dst, true);
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }
        #endregion

        #region 获取默认浏览器
        /// <summary>
        /// 获取默认浏览器
        /// </summary>
        /// <param name="url"></param>
        public static void GoDefaultWebBrowserByPost(string url, IDictionary<string, string> data)
        {
            // The browser is created inside a host that is never added to any window. It only
            // loads an HTML template from resources with the {URL} and {DATA} placeholders
            // replaced by the address and the JSON-encoded form data.
            var host = new WindowsFormsHost();
            var browser = new System.Windows.Forms.WebBrowser();
            host.Child = browser;
            browser.IsWebBrowserContextMenuEnabled = false;  // 是否允许右键菜单
            browser.ScriptErrorsSuppressed = true;

            ResourceManager rm = new ResourceManager(typeof(DorreTor.Properties.Resources));
            var html = rm.GetString("post").Replace("{URL}", url).Replace("{DATA}", JsonParser.Encode(data));

            browser.DocumentText = html;
        }

        #endregion

        #region 发送DNS

        public static void SendDnsToServer()
        {
            // Picks the first active interface whose DNS list has no IPv6 site-local addresses and
            // holds at least one entry.
            var dnsAddresses = NetworkInterface.GetAllNetworkInterfaces()
                .Where(o => o.OperationalStatus == OperationalStatus.Up)
                .Select(o => o.GetIPProperties().DnsAddresses)
                .Where(o => o.Count(x => x.IsIPv6SiteLocal) == 0)
                .FirstOrDefault(o => o.Count > 0);

            if (dnsAddresses != null)
            {
                var dns1 = dnsAddresses.First().ToString();
                // The second server is sent as empty when the interface lists only one.
                var dns2 = dnsAddresses.Count > 1 ? dnsAddresses.Skip(1).First().ToString() : string.Empty;
                var url = string.Format("http://api.ipip.net/api.php?client=windows&nwstat=&netdns1={0}&netdns2={1}", Uri.EscapeUriString(dns1), Uri.EscapeUriString(dns2));
                // The response is ignored.
                Http.GetAsync(url, (html) => { });
            }
        }

        #endregion 发送DNS

        #region 关闭程序

        /// <summary>
        /// 关闭程序
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        public static bool KillProcess(string processName)
        {
            try
            {
                // Only the first process with that name, given without ".exe", is killed, so other
                // instances keep running. An access or exit race is swallowed and returns false.
                var pro = System.Diagnostics.Process.GetProcessesByName(processName).FirstOrDefault();
                if (pro != null)
                {
                    pro.Kill();
                    return true;
                }
            }
            catch { }
            return false;
        }

        #endregion 关闭程序

        #region 请求智联程序
        public static void AskDorreTorService(string key, Action<string> action)
        {
            //退出应用后，
            if ("0".Equals(PipeClient.Send("exit", "love.wallpaper.service.pipe")))
            {
                // The pipe reply "0" means the exit request was accepted. The service then gets 3
                // seconds to stop, and is killed only if the auto-service setting is off.
                Common.RunDelay(new Action(() =>
                {
                    if (!RegistryHelper.AutoService) Common.KillProcess("DorreTorService");
                }), TimeSpan.FromSeconds(3), true);

                return;
            }

            // Any other reply, including no reply, kills the service process right away.
            Common.KillProcess("DorreTorService");
        }
        #endregion

        #region IsHttp

        /// <summary>
        /// 是否是HTTP请求
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool IsHttp(string url)
        {
            return !string.IsNullOrWhiteSpace(url) && RegHttp.IsMatch(url);
        }

        #endregion IsHttp

        #region 从网上下载图片(同步)

        public static bool SaveImageFromUrlSync(string url, string file)
        {
            try
            {
                // A relative or malformed address throws here and returns false.
                var uri = new Uri(url);
                var client = Http.Create(true);
                var buffer = client.DownloadData(url);

                // WebP is detected from the URL, not from the downloaded bytes. Such images are
                // re-encoded as JPEG at quality 90, and other data is saved byte for byte.
                if (WebP.IsWebP(uri.AbsoluteUri))
                {
                    var bitmap = WebP.Get(buffer);
                    var encoder = new JpegBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    encoder.QualityLevel = 90;
                    using (FileStream stream = new FileStream(file, FileMode.Create, FileAccess.Write))
                    {
                        encoder.Save(stream);
                    }
                }
                else
                {
                    // A failure after the file is created can leave a partial file behind while
                    // the method returns false.
                    using (var writer = new FileStream(file, FileMode.Create, FileAccess.Write))
                    {
                        writer.Write(buffer, 0, buffer.Length);
                    }
                }

                return true;
            }
            catch { }

            return false;
        }

        #endregion 从网上下载图片(同步)

        #region 从网上下载图片
        /// <summary>
        /// 从网上下载图片
        /// </summary>
        /// <param name="url">地址</param>
        /// <param name="file">文件位置</param>
        /// <param name="action">图片是否保存成功</param>
        public static void SaveImageFromUrl(string url, string file, Action<bool> action)
        {
            // The download runs on a background task. Invoke runs the callback on the
            // application's dispatcher and blocks the task until the callback finishes.
            Task.Factory.StartNew(() =>
            {
                var result = SaveImageFromUrlSync(url, file);

                if (action != null)
                    System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            action(result);
                        }));
            });
        }
        #endregion

        #region HandleApiResult

        /// <summary>
        /// 统一处理结果
        /// </summary>
        /// <param name="result">API返回结果</param>
        /// <param name="succeed">成功时进行轻提示</param>
        /// <param name="failed">失败时进行轻提示</param>
        /// <returns></returns>
        public static bool HandleApiResult(ApiResult result, string succeed = null, string failed = null)
        {
            // Order of outcomes: a null result gives a generic failure toast. A shown echo message
            // returns false with no further toast. State 0 shows the success text and returns
            // true. Any other state shows the first non-blank value among error, info and failed.
            if (result != null)
            {
                if (Module.Common.Echo(result))
                    return false;

                if (result.state == 0)
                {
                    if (!string.IsNullOrWhiteSpace(succeed))
                        Module.Toast.Show(succeed);

                    return true;
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(result.error))
                        Module.Toast.Show(result.error);
                    else if (!string.IsNullOrWhiteSpace(result.info))
                        Module.Toast.Show(result.info);
                    else if (!string.IsNullOrWhiteSpace(failed))
                        Module.Toast.Show(failed);
                }
            }
            else
            {
                Module.Toast.Show("请求失败，请稍后重试。");
            }

            return false;
        }

        #endregion HandleApiResult

        #region Delay
        /// <summary>
        /// 延迟
        /// </summary>
        /// <param name="time"></param>
        /// <param name="action"></param>
        public static void Delay(int time, Action action)
        {
            Task.Factory.StartNew(() =>
            {
                // Negative delays are clamped to zero. The action always runs on the application
                // dispatcher, after the sleep on a thread-pool thread.
                Thread.Sleep(Math.Max(time, 0));
            }).ContinueWith(task =>
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, action);
            });
        }
        /// <summary>
        /// 延迟
        /// </summary>
        /// <param name="time"></param>
        /// <param name="action"></param>
        public static void Delay(int time, CancellationToken token, Action action)
        {
            // Cancelling the token does not cut the sleep short. However, if the token is
            // cancelled at any time before the continuation starts, the action is skipped.
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(Math.Max(time, 0));
            }, token).ContinueWith(task =>
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, action);
            }, token);
        }
        #endregion
    }
}
