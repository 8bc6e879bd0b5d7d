/*
 * Popup that recommends an app chosen from previews cached on disk. The Settings key "ad.preview"
 * maps keys to ApiExchangeApp entries, and the folder of the same name under Folder.SettingsFolder
 * holds one image file per key. Showing a preview resets App.CurrentApp.adCount, reports a view to
 * the app's analyze url and removes the entry from the cache, so Random does not offer it again;
 * clicking through reports a click.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using DorreTor.Data;
using DorreTor.Api;
using DorreTor.Module;

namespace DorreTor
{
    /// <summary>
    /// 推荐广告控件
    /// </summary>
    public partial class DetailAd : UserControl
    {
        ApiExchangeApp mApp;
        public DetailAd(ApiExchangeApp app = null)
        {
            InitializeComponent();
            if (app == null)
            {
                app = Random();
            }
            if (app != null)
            {
                mApp = app;
                SetImage();
                App.CurrentApp.adCount = 0;
                Http.Post(mApp.analyze, "key=" + Uri.EscapeDataString(mApp.view), null);
                var cache = Settings.Get<Dictionary<string, ApiExchangeApp>>("ad.preview");
                // The cache is written back to Settings only when an entry was actually removed.
                if (cache.Remove(app.key))
                {
                    Settings.Set("ad.preview", cache);
                }
            }
        }

        private void SetImage()
        {
            var folder = new DirectoryInfo(Path.Combine(Folder.SettingsFolder, "ad.preview"));
            if (folder.Exists)
            {
                var file = new FileInfo(Path.Combine(folder.FullName, mApp.key));
                using (FileStream fs = new FileStream(file.FullName, FileMode.Open))
                {
                    try
                    {
                        BitmapSource b = null;

                        // The format is chosen from the name in mApp.image, not from the file's
                        // bytes.
                        if (WebP.IsWebP(mApp.image))
                        {
                            b = WebP.Get(fs);
                        }
                        else
                        {
                            // The file is copied into memory and loaded with OnLoad, so the bitmap
                            // no longer needs the stream once both are disposed.
                            using (var stream = Common.ConvertStreamToMemory(fs))
                            {
                                var bitmap = new BitmapImage();
                                bitmap.BeginInit();
                                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                                bitmap.StreamSource = stream;
                                bitmap.EndInit();
                                b = bitmap;
                            }
                        }
                        // A frozen bitmap is read-only and can be used from any thread.
                        b.Freeze();
                        ToastContent.Background = new ImageBrush(b) { Stretch = Stretch.UniformToFill };
                    }
                    catch (System.Exception)
                    {
                        // If decoding fails, the popup is left without a background image.
                        return;
                    }
                }
            }
        }
        private void Close(object sender, RoutedEventArgs e)
        {
            App.Root.PopupCancel(this);
        }
        private void GoMore(object sender, RoutedEventArgs e)
        {
            if (mApp != null)
            {
                // After a click-through, the recommendation interval in Detail doubles to every 20
                // pages.
                App.CurrentApp.adPower = 2;
                Uri target;
                // Only an absolute URI that is neither a file nor a UNC path is started.
                if (Uri.TryCreate(mApp.windows_app, UriKind.Absolute, out target) && !target.IsFile && !target.IsUnc)
                {
                    Process.Start(mApp.windows_app);
                }
                Http.Post(mApp.analyze, "key=" + Uri.EscapeDataString(mApp.click), null);
            }
        }
        /// <summary>
        /// 随机返回预览推荐
        /// </summary>
        /// <returns></returns>
        public static ApiExchangeApp Random()
        {
            var folder = new DirectoryInfo(Path.Combine(Folder.SettingsFolder, "ad.preview"));
            if (folder.Exists)
            {
                var json = Settings.Get<Dictionary<string, ApiExchangeApp>>("ad.preview");
                if (json != null && json.Count > 0)
                {
                    // Picks a random index with a generator seeded from the clock ticks; for
                    // example, with 3 entries Next returns 0, 1 or 2.
                    var r = new Random((int)DateTime.Now.Ticks).Next(json.Count);
                    var key = json.Keys.ToArray()[r];
                    var file = new FileInfo(Path.Combine(folder.FullName, key));
                    // If the chosen entry's image is missing or empty, null is returned without
                    // trying another entry.
                    if (file.Exists && file.Length > 0)
                    {
                        return json[key];
                    }
                }

            }
            return null;
        }
    }
}
