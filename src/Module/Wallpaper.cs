using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using DorreTor.Api;
using Microsoft.Win32;

namespace DorreTor.Module
{
    /// <summary>
    /// 桌面壁纸
    /// </summary>
    public class Wallpaper
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);

        private const int SPI_SETDESKWALLPAPER = 0x0014;
        private const int SPIF_UPDATEINIFILE = 0x01;
        private const int SPIF_SENDWININICHANGE = 0x02;

        private static readonly Random random = new Random();

        /// <summary>
        /// 设置壁纸。monitor is the index of one monitor (Windows 8 and later), -1 for all of them.
        /// The picture is first kept as a jpg of its own in the settings folder: callers hand in
        /// downloads without an extension, in the temp folder the settings page may empty. A new
        /// name each time makes the system read it again.
        /// </summary>
        public static bool SetWallpaper(string file, int monitor = -1)
        {
            try
            {
                bool one = monitor >= 0 && Hardware.IsStaticWindows8;
                // One monitor replaces only its own file; all monitors replace every file.
                string prefix = one ? string.Format("wallpaper{0}_", monitor) : "wallpaper";
                foreach (var old in Directory.GetFiles(Folder.SettingsFolder, prefix + "*.jpg"))
                {
                    File.Delete(old);
                }
                string target = Path.Combine(Folder.SettingsFolder, string.Format("{0}{1}.jpg", one ? prefix : "wallpaper_", DateTime.Now.Ticks));
                if (!Common.ConvertImageToJpeg(file, target))
                {
                    return false;
                }
                file = target;
                if (one)
                {
                    DesktopWallpaper.SetWallpaper((uint)monitor, file);
                    return true;
                }
                return SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, file, SPIF_UPDATEINIFILE | SPIF_SENDWININICHANGE);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 还原锁屏壁纸: removes the LockScreenImage policy Global.SetLockScreen writes, so the
        /// system's own lock screen returns. Needs administrator rights; without them nothing
        /// changes.
        /// </summary>
        public static void disableCustomBackground()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Microsoft\Windows\Personalization", true))
                {
                    if (key != null)
                    {
                        key.DeleteValue("LockScreenImage", false);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 随机更换壁纸 from the sources the settings page saved ("autochange.source"): a picture
        /// of the local folders, or the next one the server's auto_wallpaper list ("autochange.url")
        /// gives for the loved and category sources. Works on a worker thread; done(succeeded,
        /// error message) runs on the UI thread. state is the caller's own; every caller passes null.
        /// </summary>
        public static void SetWallpaperRandomAsync(Action<bool, string> done, object state)
        {
            Task.Factory.StartNew(() =>
            {
                ApiItem item = null;
                string error;
                try
                {
                    error = SetWallpaperRandom(out item);
                }
                catch (Exception ex)
                {
                    error = "更换壁纸失败：" + ex.Message;
                }
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (item != null)
                    {
                        History.Add(item);
                    }
                    if (done != null)
                    {
                        done(error == null, error);
                    }
                }));
            });
        }

        /// <summary>
        /// Null when the wallpaper changed, else the message for the user; item is what was set.
        /// When both kinds of source are open, each change picks one of them at random.
        /// </summary>
        private static string SetWallpaperRandom(out ApiItem item)
        {
            item = null;
            ApiSources source = Settings.Get<ApiSources>("autochange.source", new ApiSources());
            List<string> files = new List<string>();
            if (source.local.open)
            {
                foreach (var folder in new[] { Folder.ImageFolder, Folder.ImageIncFolder })
                {
                    files.AddRange(Directory.GetFiles(folder, "*.jpg", SearchOption.TopDirectoryOnly));
                }
            }
            bool online = source.loved.open || (source.category.open && source.category.data != null && source.category.data.Length > 0);
            if (files.Count == 0 && !online)
            {
                return "没有可以更换的壁纸，请在设置中选择壁纸来源。";
            }

            if (online && (files.Count == 0 || random.Next(2) == 0))
            {
                ApiItem next = NextOnline(source);
                if (next != null)
                {
                    string file = Path.Combine(Folder.TempFolder, "autochange.jpg");
                    if (!Common.SaveImageFromUrlSync(next.image.original ?? next.image.big, file))
                    {
                        return "下载壁纸失败，请稍后重试。";
                    }
                    if (!SetWallpaper(file))
                    {
                        return "设置壁纸失败。";
                    }
                    item = next;
                    return null;
                }
                if (files.Count == 0)
                {
                    return "获取壁纸失败，请检查网络连接。";
                }
            }

            string pick = files[random.Next(files.Count)];
            if (!SetWallpaper(pick))
            {
                return "设置壁纸失败。";
            }
            item = new ApiItem { image = new ApiImage { small = pick } };
            return null;
        }

        /// <summary>
        /// The next picture of the online sources. The pictures not yet used are kept in
        /// "autochange.category.list" (the settings page empties it whenever the sources change);
        /// when none are left, a new list is asked of "autochange.url" with the sources and the
        /// user. Null when there is none.
        /// </summary>
        private static ApiItem NextOnline(ApiSources source)
        {
            List<ApiItem> list = JsonParser.Parse<List<ApiItem>>(Settings.Get<string>("autochange.category.list", string.Empty));
            if (list == null || list.Count == 0)
            {
                string url = Settings.Get<string>("autochange.url", null);
                if (string.IsNullOrEmpty(url))
                {
                    return null;
                }
                int user = OAuth.Auth.Current.Available ? OAuth.Auth.Current.oAuth.user_id : 0;
                url = string.Format("{0}{1}user_id={2}&options={3}", url, url.IndexOf('?') >= 0 ? "&" : "?", user,
                    Uri.EscapeDataString(JsonParser.Encode<ApiSources>(source)));
                ApiList answer = JsonParser.ParseUrlSync<ApiList>(url);
                if (answer == null || answer.data == null)
                {
                    return null;
                }
                list = answer.data.Where(o => o.image != null && !o.IsAd && !string.IsNullOrEmpty(o.image.original ?? o.image.big)).ToList();
                if (list.Count == 0)
                {
                    return null;
                }
            }
            ApiItem item = list[0];
            list.RemoveAt(0);
            Settings.Set<string>("autochange.category.list", JsonParser.Encode<List<ApiItem>>(list));
            return item;
        }
    }
}
