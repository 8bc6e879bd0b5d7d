/*
 * Picks the current advertisement image from the settings folder "ad.welcome". A file is chosen
 * only if its name is also a key in the settings dictionary of the same name. The static Set is
 * called two ways. Welcome calls it with no panel only to test whether an ad is due. This page
 * calls it with its Root panel to report a view and draw the image. When the page loads, it calls
 * Set and either waits 3 seconds or navigates to MainPage at once. The buttons skip straight to
 * MainPage or open the ad's link.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using DorreTor.Module;
using DorreTor.Api;
using System.Windows.Threading;
using System.IO;
using System.Windows.Media.Imaging;

namespace DorreTor {
    public partial class WelcomeAd : Page {
        DispatcherTimer timer;
        ApiLoadImage mInfo;
        public WelcomeAd() {
            this.InitializeComponent();
            this.Loaded += delegate(object sender, RoutedEventArgs e) {
                this.mInfo = Set(this.Root);
                // If an ad was found, it stays for 3 seconds before MainPage. Otherwise the page
                // leaves at once.
                if (this.mInfo != null)
                {
                    this.timer = Common.RunDelay(delegate() {
                        NavigationService.Navigate(new DorreTor.MainPage());
                    }, TimeSpan.FromSeconds(3), true);
                }
                else {
                    this.NavigationService.Navigate(new DorreTor.MainPage());
                }
            };
        }
        /// <summary>
        /// This returns null when the folder or the settings dictionary is missing, or when no file
        /// is due. Unlike Welcome, it deletes empty files and files whose times don't parse. The
        /// first file inside its time window that has a settings entry is selected. Because
        /// selected is set before decoding, a failed decode still returns the entry. With a null
        /// root, nothing is drawn and no view is reported, but expired files are still deleted.
        /// </summary>
        public static ApiLoadImage Set(System.Windows.Controls.Panel root = null) {
            DirectoryInfo di = new DirectoryInfo(System.IO.Path.Combine(Folder.SettingsFolder, "ad.welcome"));
            if (!di.Exists) return null;
            var set = Settings.Get<Dictionary<string, ApiLoadImage>>("ad.welcome", null);
            if (set == null) return null;
            ApiLoadImage selected = null;
            bool noneSelected = true;
            DateTime start = new DateTime(1970, 1, 1);
            long now = (DateTime.UtcNow.Ticks - start.Ticks) / 10000000;
            
            FileInfo[] files = di.GetFiles();
            foreach (FileInfo fi in files) {
                try {
                    if (fi.Length == 0) { fi.Delete(); continue; }
                    string[] names = fi.Name.Split(',');
                    // Names need four comma-separated fields: [0] start, [1] end in seconds since
                    // 1970 (UTC), [3] "w" for WebP.
                    long sTime, eTime;
                    if(names.Length != 4 || !long.TryParse(names[0], out sTime) || !long.TryParse(names[1], out eTime)) { fi.Delete(); continue; }
                    // For example, "100,200,x,j" read when now is 150, with that name in the
                    // dictionary, is selected and decoded as a normal image.
                    if (noneSelected && now > sTime && now < eTime && set.ContainsKey(fi.Name)) {
                        selected = set[fi.Name];
                        noneSelected = false;
                        if (root != null) {
                            // This requests the entry's view URL and ignores the answer.
                            Http.GetAsync(selected.view, delegate(string act) { }); //report view
                            using (FileStream fs = new FileStream(fi.FullName, FileMode.Open))
                            {
                                try
                                {
                                    BitmapSource source = null;
                                    if (names[3] == "w")
                                    {
                                        source = DorreTor.Module.WebP.Get(fs);
                                    }
                                    else
                                    {
                                        using (Stream ms = Common.ConvertStreamToMemory(fs))
                                        {
                                            BitmapImage img = new BitmapImage();
                                            img.BeginInit();
                                            img.CacheOption = BitmapCacheOption.OnLoad;
                                            img.StreamSource = ms;
                                            img.EndInit();
                                            source = img;
                                        }
                                    }
                                    source.Freeze();
                                    ImageBrush b = new ImageBrush(source);
                                    b.Stretch = Stretch.UniformToFill;
                                    root.Background = b;
                                }
                                catch (Exception) {}
                            }
                        }
                    }
                    // Expired files are deleted on every call, whether or not they were selected.
                    if (now > eTime) fi.Delete();
                } catch { }
            }
            return selected;
        }

        /// <summary>
        /// The timer is stopped first so it can't navigate a second time.
        /// </summary>
        private void GoApp(object sender, RoutedEventArgs e) {
            if (this.timer != null) this.timer.Stop();
            NavigationService.Navigate(new DorreTor.MainPage());
        }

        private void GoMore(object sender, RoutedEventArgs e) {
            // The ad's link is passed to Process.Start only when an ad was selected.
            if (this.mInfo != null) System.Diagnostics.Process.Start(this.mInfo.link);
        }
    }
}
