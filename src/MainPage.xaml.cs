/*
 * Backs the main wallpaper page: it fills a shared MasterData object, binds it as the DataContext,
 * and routes list, tab, button and menu events to navigation or to data requests on that object.
 * The constructor starts several independent HTTP requests: a version check, and three image-cache
 * syncs that compare a folder under the settings folder with a server list, delete cached files
 * that no longer match, and queue the missing ones for startGetLoadImages to download one at a
 * time. Tab handlers load a tab's collection only while it is empty, and list handlers navigate to
 * a detail or search page and then clear the selection. A number passed to the constructor is
 * resolved in a one-shot Loaded handler. While the page is loaded, login changes are copied into
 * Data.IsLogin; the handler is subscribed on Loaded and removed on Unloaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using DorreTor.Api;
using DorreTor.Module;
using DorreTor.Data;
using System.Diagnostics;
using System.Windows.Navigation;
using DorreTor.OAuth;
using System.Windows.Input;

namespace DorreTor
{
    public partial class MainPage : CustomPage
    {
        /// <summary>
        /// Set only when the constructor receives a non-empty number; MainPage_Loaded reads it to
        /// build the lookup URL.
        /// </summary>
        private string mNumber;

        /// <summary>
        /// Holds the collections and request methods that the XAML binds to; every handler on this
        /// page reads or changes state through it.
        /// </summary>
        MasterData Data
        {
            get;
            set;
        }
        public MainPage(string number = null)
        {
            InitializeComponent();

            this.Data = new MasterData();

            // At most the first 60 home items seed the start list; a shorter home list gives
            // fewer.
            foreach(var i in App.CurrentApp.ApiHome.data.Take(60)) 
            {
                this.Data.StartData.Add(i);
            }
            // The next-page link of the home response, or empty when the response has no link
            // object; only lbStart_SelectionChanged passes it on to Detail.
            this.Data.homeUrl = App.CurrentApp.ApiHome.link != null ? App.CurrentApp.ApiHome.link.next : string.Empty;

            this.Data.RequestTheme();
            this.DataContext = this.Data;

            Common.RequestAnalyze();

            // Any exception in this callback, including a parse failure, is swallowed, so a failed
            // version check shows nothing.
            Http.GetAsync(App.CurrentApp.Api.@more.version, (json) =>
            {
                try
                {
                    var v = JsonParser.Parse<ApiVersion>(json);
                    // Prompts only when the server's version_code is above 33 and a download URL
                    // exists: 34 prompts, 33 does not.
                    if (v != null 
                        && v.version_code > 33
                        && !string.IsNullOrEmpty(v.download))
                    {
                        // The dialog is posted through Dispatcher.BeginInvoke so that it runs on
                        // the page's UI thread.
                        Dispatcher.BeginInvoke((Action<string>)(url =>
                        {
                            // OK passes the download URL to Data.Updata; Cancel does nothing.
                            if (MessageBox.Show(v.descripation + "\r\n\r\n如需更新请选择确定按钮。", string.Format("爱壁纸有 {0} 版本了", v.version_name), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                                this.Data.Updata(v.download);
                        }), v.download);
                    }
                }
                catch { }
            });

            // When the WebP component did not load, the user is shown the DLL folder, App.exit is
            // set and shutdown is requested.
            if(!WebP.Succeeded)
            {
                MessageBox.Show(string.Format("图像解析组件加载失败，请保证目录“{0}”可以访问。", App.CurrentApp.DllPath), "爱壁纸");
                App.exit = true;
                App.CurrentApp.Shutdown();
            }

            // Welcome images are cached under names made of five comma-separated fields: stime,
            // etime, image size, "w" for a WebP URL or "j" otherwise, and number.
            Http.GetAsync(App.CurrentApp.Api.@more.loadimage, (json) =>
            {
                var li = JsonParser.Parse<List<ApiLoadImage>>(json);
                if(li != null)
                {
                    var folder = new DirectoryInfo(Path.Combine(Folder.SettingsFolder, "welcome"));
                    if (!folder.Exists)
                    {
                        folder.Create();
                    }

                    // Each cached file is deleted unless its name has exactly five fields and
                    // matches a server entry on every field; a matching file removes its entry
                    // from li so it is not downloaded again.
                    foreach (var file in folder.GetFiles())
                    {
                        // Exceptions are swallowed per file, so one file that cannot be deleted
                        // does not stop the loop over the rest.
                        try
                        {
                            var fields = file.Name.Split(',');
                            if (fields.Length != 5)
                            {
                                file.Delete();
                                continue;
                            }

                            // Entries are matched on the string forms of stime and etime; if
                            // several share both, FirstOrDefault takes the first.
                            var currentLi = li.FirstOrDefault(o => o.stime.ToString() == fields[0] && o.etime.ToString() == fields[1]);
                            if (currentLi != null)
                            {
                                var webpMark = WebP.IsWebP(currentLi.heng.url) ? "w" : "j";
                                if (currentLi.heng.size.ToString() == fields[2] && webpMark == fields[3] && currentLi.number == fields[4])
                                {
                                    li.Remove(currentLi);
                                }
                                else
                                {
                                    file.Delete();
                                }
                            }
                            else
                            {
                                file.Delete();
                            }
                        }
                        catch { }
                    }

                    // Each entry still in li becomes a [url, target path] pair; stime 100, etime
                    // 200, size 5000, a WebP URL and number 7 give the file name
                    // "100,200,5000,w,7".
                    var download = new List<string[]>();
                    foreach (var l in li)
                    {
                        var format = string.Format("{0},{1},{2},{3},{4}", l.stime, l.etime, l.heng.size, WebP.IsWebP(l.heng.url) ? "w" : "j", l.number);

                        download.Add(new string[]{
                            l.heng.url,
                            Path.Combine(folder.FullName, format)
                        });
                    }
                    this.startGetLoadImages(download);
                }
            });

            // Welcome ads use the same reconcile as the welcome images, but with four name fields
            // and no number.
            Http.GetAsync(App.CurrentApp.Api.@more.advert_welcome, (json) =>
            {
                var li = JsonParser.Parse<List<ApiLoadImage>>(json);
                if (li != null)
                {
                    // Copied before the loop below removes matched entries, so the settings
                    // dictionary later covers every ad from the server, not only the ones still to
                    // download.
                    var liArray = li.ToArray();

                    var folder = new DirectoryInfo(Path.Combine(Folder.SettingsFolder, "ad.welcome"));
                    if (!folder.Exists)
                    {
                        folder.Create();
                    }

                    // Listed once before the loop; the stale-key step below uses this same
                    // listing, so a name deleted during the loop still counts as present there.
                    var downFiles = folder.GetFiles();
                    foreach (var file in downFiles)
                    {
                        try
                        {
                            var fields = file.Name.Split(',');
                            if (fields.Length != 4)
                            {
                                file.Delete();
                                continue;
                            }

                            var currentLi = li.FirstOrDefault(o => o.stime.ToString() == fields[0] && o.etime.ToString() == fields[1]);
                            if (currentLi != null)
                            {
                                var webpMark = WebP.IsWebP(currentLi.heng.url) ? "w" : "j";
                                if (currentLi.heng.size.ToString() == fields[2] && webpMark == fields[3])
                                {
                                    li.Remove(currentLi);
                                }
                                else
                                {
                                    file.Delete();
                                }
                            }
                            else
                            {
                                file.Delete();
                            }
                        }
                        catch { }
                    }

                    var download = new List<string[]>();
                    foreach (var l in li)
                    {
                        var format = string.Format("{0},{1},{2},{3}", l.stime, l.etime, l.heng.size, WebP.IsWebP(l.heng.url) ? "w" : "j");
                        download.Add(new string[]{
                            l.heng.url,
                            Path.Combine(folder.FullName, format)
                        });
                    }

                    
                    // The "ad.welcome" setting maps a cache file name to its ad record; when
                    // absent it starts as an empty dictionary.
                    var dic = Settings.Get<Dictionary<string, ApiLoadImage>>("ad.welcome", null);
                    if (dic == null)
                    {
                        dic = new Dictionary<string, ApiLoadImage>();
                    }

                    // Drops keys that match none of the listed file names.
                    var staleKeys = dic.Keys.Except(downFiles.Select(o => o.Name)).ToArray();
                    foreach(var k in staleKeys)
                    {
                        dic.Remove(k);
                    }

                    // Every ad from the server is written under its file-name key, replacing an
                    // earlier record with the same key; ads still to download get an entry before
                    // their file exists.
                    foreach (var ad in liArray)
                    {
                        var format = string.Format("{0},{1},{2},{3}", ad.stime, ad.etime, ad.heng.size, WebP.IsWebP(ad.heng.url) ? "w" : "j");
                        dic[format] = ad;
                    }
                    Settings.Set<Dictionary<string, ApiLoadImage>>("ad.welcome", dic);


                    this.startGetLoadImages(download);
                }
            });

            // Preview images are cached under each app's key; the whole server list is saved to
            // the "ad.preview" setting.
            Http.GetAsync(App.CurrentApp.Api.more.exchange_apps, (json) =>
            {
                var li = JsonParser.Parse<List<ApiExchangeApp>>(json);
                if (li != null)
                {
                    var folder = new DirectoryInfo(Path.Combine(Folder.SettingsFolder, "ad.preview"));
                    if (!folder.Exists)
                    {
                        folder.Create();
                    }

                    var downFiles = folder.GetFiles();

                    DateTime cutoff = DateTime.Now.AddMonths(-1);
                    // A file is removed when it was created more than a month ago or is empty, so
                    // it is fetched again below.
                    FileInfo[] staleFiles = downFiles.Where(o => cutoff > o.CreationTime || o.Length == 0).ToArray();
                    foreach (var file in staleFiles)
                    {
                        file.Delete();
                    }


                    // ToDictionary throws on a duplicate key, so the keys in the server list must
                    // be unique for this step and the download queue to run.
                    Settings.Set<Dictionary<string, ApiExchangeApp>>("ad.preview", li.ToDictionary(k => k.key, v => v));



                    var download = new List<string[]>();
                    foreach (var l in li)
                    {
                        var filename = Path.Combine(folder.FullName, l.key);
                        // Only absent files are queued, so a cached preview is reused until the
                        // age or empty-file rule above removes it.
                        if (!File.Exists(filename))
                        {
                            download.Add(new string[]{
                               l.image,
                               filename
                            });
                        }
                    }
                    this.startGetLoadImages(download);
                }
            });

            Auth.Current.InitFromUrl();

            // Runs once, three seconds later, passing the API object to Common.Echo.
            Common.RunDelay(() =>
            {
                Common.Echo(App.CurrentApp.Api);
            }, TimeSpan.FromSeconds(3), true);

            // The Loaded handler is attached only when a number was given.
            if (!string.IsNullOrEmpty(number))
            {
                this.mNumber = number;
                this.Loaded += this.MainPage_Loaded;
            }
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Detached first so the lookup runs only on the first Loaded event, even if the page
            // is loaded again later.
            this.Loaded -= this.MainPage_Loaded;

            try
            {
                // The escaped number replaces the "{id}" placeholder; a number "a b" becomes
                // "a%20b".
                var url = App.CurrentApp.Api.more.number_download.Replace("{id}", Uri.EscapeDataString(mNumber));

                JsonParser.ParseUrl<ApiList>(url, (result) =>
                {
                    try
                    {
                        if (result != null && result.type != null)
                        {
                            // A "list" type opens Specials with the same URL; any other type opens
                            // Detail on the returned items starting at the first one. Exceptions
                            // are swallowed.
                            if (result.type.Equals("list"))
                            {
                                App.NavigationWindow.Navigate(new Specials(url, null));
                            }
                            else
                            {
                                App.NavigationWindow.Navigate(new Detail(result.data, result.data[0]));
                            }
                        }
                    }
                    catch { }
                });
            }
            catch { }
        }


        /// <summary>
        /// Takes the last job from the list, starts its download, and starts the next job from the
        /// completion handler, so the jobs run one at a time in reverse list order. The list is
        /// emptied as this runs, and an empty list returns at once. Each job is [source URL, target
        /// file path].
        /// </summary>
        void startGetLoadImages(IList<string[]> loadImages)
        {
            if (loadImages.Count > 0)
            {
                string[] job = loadImages[loadImages.Count - 1];
                loadImages.RemoveAt(loadImages.Count - 1);

                var web = Http.Create(true);
                web.DownloadFileCompleted += (s, e) =>
                {
                    this.startGetLoadImages(loadImages);
                };
                web.DownloadFileAsync(new Uri(job[0]), job[1]);
            }
        }


        /// <summary>
        /// Clearing the selection at the end raises this event again with index -1, which the guard
        /// ignores; clearing also lets the same item be picked twice in a row. The other list
        /// handlers below follow the same pattern.
        /// </summary>
        private void lbCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as ListBox;
            if (lb.SelectedIndex == -1)
            {
                return;
            }

            var selectedItem = lb.SelectedItem as ApiCategory;

            App.NavigationWindow.Navigate(new Search(selectedItem.url, selectedItem.name));

            lb.SelectedIndex = -1;
        }

        private void lbSpecial_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as ListBox;
            if (lb.SelectedIndex == -1)
            {
                return;
            }
            var selectedItem = lb.SelectedItem as ApiSpecial;

            App.NavigationWindow.Navigate(new Specials(selectedItem.detail, selectedItem.name));

            lb.SelectedIndex = -1;
        }
        private void lbStart_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as ListBox;
            if (lb.SelectedIndex == -1)
            {
                return;
            }

            var selectedItem = lb.SelectedItem as ApiItem;

            // Detail gets the whole start list so the chosen item is shown within it, plus the
            // home next-page link.
            App.NavigationWindow.Navigate(new Detail(this.Data.StartData, selectedItem, Data.homeUrl));

            lb.SelectedIndex = -1;
        }
        private void lbLucky_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as ListBox;
            if (lb.SelectedIndex == -1)
            {
                return;
            }

            var selectedItem = lb.SelectedItem as ApiItem;

            App.NavigationWindow.Navigate(new Detail(this.Data.LuckyData, selectedItem));
            lb.SelectedIndex = -1;
        }
        private void lbTag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as ListBox;
            if (lb.SelectedIndex == -1)
            {
                return;
            }

            // A direct cast rather than "as", so a selected item of another type throws here
            // instead of giving null.
            var item = (ApiTag)lb.SelectedItem;

            App.NavigationWindow.Navigate(new Search(item.url, item.name));
            lb.SelectedIndex = -1;
        }
        private void lbManage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as ListBox;
            if (lb.SelectedIndex == -1)
            {
                return;
            }

            var selectedItem = lb.SelectedItem as ApiItem;

            App.NavigationWindow.Navigate(new Detail(this.Data.LocalData, selectedItem));
            lb.SelectedIndex = -1;
        }
        private void lbEtc_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as ListBox;
            if (lb.SelectedIndex == -1)
            {
                return;
            }
            // The items of this list are strings that GoMore matches against its menu labels.
            GoMore((string)lb.SelectedItem);

            lb.SelectedIndex = -1;
        }


        /// <summary>
        /// Scrolls the list back to the top before clearing it, then requests a new batch.
        /// </summary>
        private void bLucky_Click(object sender, RoutedEventArgs e)
        {
            var scroll = Common.FindChildOfType<ScrollViewer>(this.lbLucky);
            if (scroll != null)
            {
                scroll.ScrollToHome();
            }
            this.Data.LuckyData.Clear();
            this.Data.RequestLucky(App.CurrentApp.Api.tryluck);
        }

        private void bTags_Click(object sender, RoutedEventArgs e)
        {
            var scroll = Common.FindChildOfType<ScrollViewer>(this.lbTag);
            if (scroll != null)
            {
                scroll.ScrollToHome();
            }
            
            this.Data.TagData.Clear();
            this.Data.RequestTag(App.CurrentApp.Api.tag.cloud, false);

            // The scroll monitor of the tag list is reset after the list is cleared.
            ScrollViewerMonitor.ScrollViewerMonitor.Reset(this.lbTag);
        }

        /// <summary>
        /// Removes a local wallpaper: the file at image.small is deleted first, and the item leaves
        /// LocalData only if that delete did not throw. An IOException shows a file-in-use message;
        /// other exceptions are not caught here.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("要删除这张壁纸吗？", "删除确认", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                var btn = sender as Button;
                var f = btn.Tag as ApiItem;
                try
                {
                    File.Delete(f.image.small);
                    this.Data.LocalData.Remove(f);
                }
                catch (IOException)
                {
                    MessageBox.Show("文件被占用，请稍后重试？", "删除失败");
                }
            }
        }

        /// <summary>
        /// Imports an image chosen by the user into the include folder as a JPEG.
        /// </summary>
        private void bInclude_Click(object sender, RoutedEventArgs e)
        {
            var file = new System.Windows.Forms.OpenFileDialog();
            if (file.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Drawing.Bitmap im;
                try
                {
                    im = new System.Drawing.Bitmap(file.FileName);
                }
                // A file that is not an image is not imported.
                catch (ArgumentException)
                {
                    return;
                }
                // An image with zero area is not saved, but the local list is still refreshed
                // below.
                if (im.Width * im.Height > 0)
                {
                    // The name is the current time to the second, for example "20240101120000.jpg"
                    // style with fourteen digits, so two imports in the same second get the same
                    // name.
                    var incFile = Path.Combine(Module.Folder.ImageIncFolder, DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg");
                    im.Save(incFile, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                im.Dispose();
                this.Data.RequestLocal();
            }
        }

        /// <summary>
        /// Shows only the bottom app bar controls whose Tag equals the selected tab's Tag, then
        /// loads that tab's data.
        /// </summary>
        private void TabControl_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // Selection events of the lists and tab controls inside bubble up to here too.
            if (e.OriginalSource != sender) return;
            var c = sender as TabControl;
            var tag = ((TabItem)c.SelectedItem).Tag;
            if (tag == null)
            {
                return;
            }

            foreach (FrameworkElement ctrl in this.BottomAppBarContent.Children)
            {
                if (tag.Equals(ctrl.Tag))
                {
                    ctrl.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    ctrl.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            switch ((string)tag)
            {
                case "tags":
                    {
                        // Tags and lucky data load only while their collections are empty; the
                        // refresh buttons clear them to force a new request.
                        if (this.Data.TagData.Count == 0)
                        {
                            this.Data.RequestTag(App.CurrentApp.Api.tag.cloud, false);
                        }
                    }
                    break;
                case "lucky":
                    {
                        if (this.Data.LuckyData.Count == 0)
                        {
                            this.Data.RequestLucky(App.CurrentApp.Api.tryluck);
                        }
                    }
                    break;
                case "manager":
                    {
                        // The local wallpaper list reloads every time this tab is selected.
                        this.Data.RequestLocal();
                    }
                    break;
                case "theme":
                    {
                        // Selecting the first category raises lbTheme_SelectionChanged, which
                        // requests that category's themes.
                        if (this.Data.ThemeData.Count == 0 && this.Data.ThemeCategorys.Count > 0)
                        {
                            this.lbTheme.SelectedIndex = 0;
                        }
                    }
                    break;
                case "upload":
                    {
                        // The upload frame is navigated only the first time, while it has no
                        // content.
                        if (this.UploadFrame.Content == null)
                        {
                            this.UploadFrame.Navigate(new upload.ReadyPage());
                        }
                    }
                    break;
            }
        }

        private void bAuto_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(new Setup(Setup.Tab.Auto));
        }

        /// <summary>
        /// The selection is kept here, unlike the other lists, and each new selection requests that
        /// category's themes.
        /// </summary>
        private void lbTheme_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as ListBox;
            if (lb.SelectedIndex == -1)
            {
                return;
            }

            var selectedItem = lb.SelectedItem as Theme;
            this.Data.RequestTheme(selectedItem.api);
        }

        /// <summary>
        /// Any selection in the theme list is cleared at once.
        /// </summary>
        private void lbThemeData_SelectionChanged(object sender, SelectionChangedEventArgs a)
        {
            if (sender is ListBox)
            {
                if (((ListBox)sender).SelectedIndex != -1)
                {
                    ((ListBox)sender).SelectedIndex = -1;
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Data.CancelDownload();
        }

        private void TextBlock_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The current UI culture name, such as "en-US", is inserted into the address before it
            // is opened in the default browser.
            var more = string.Format("http://windows.microsoft.com/{0}/windows/downloads/personalize/themes", CultureInfo.CurrentUICulture.Name);
            System.Diagnostics.Process.Start(more);
        }

        private void btnTheme_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var value = btn.Tag as Theme;

            // Passes null as the target path; btnThemeLoad passes a path the user chose instead.
            this.Data.DownloadTheme(value.url, null);
        }

        private void btnThemeLoad_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var value = btn.Tag as Theme;


            var file = new SaveFileDialog();
            file.RestoreDirectory = true;
            file.Filter = "themepack files(*.themepack)|*.themepack";
            file.FileName = value.name;
            if (file.ShowDialog() == true)
            {
                this.Data.DownloadTheme(value.url, file.FileName);
            }
        }

        /// <summary>
        /// Handles the browse sub-tabs; events bubbling from inner controls are ignored by the
        /// OriginalSource check, and each sub-tab loads only while its collection is empty.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != sender) return;
            var c = sender as TabControl;
            var tag = ((TabItem)c.SelectedItem).Tag;
            if (tag == null)
            {
                return;
            }

            switch ((string)tag)
            {
                case "category":
                    {
                        if (this.Data.CategoryData.Count == 0)
                        {
                            // Categories are fetched and added inline here, while the other
                            // sub-tabs call request methods on Data.
                            var url = App.CurrentApp.Api.@GetBrowse("category").api;
                            Http.GetAsync(url, (json) =>
                            {
                                var li = JsonParser.Parse<List<ApiCategory>>(json);
                                if (li != null)
                                {
                                    foreach (var o in li)
                                    {
                                        this.Data.CategoryData.Add(o);
                                    }
                                }
                            });
                        }
                    }
                    break;
                case "special":
                    if (this.Data.SpecialData.Count == 0)
                    {
                        this.Data.RequestSpecial(App.CurrentApp.Api.@GetBrowse("special").api);
                    }
                    break;
                case "tops":
                    if (this.Data.TopsData.Count == 0)
                    {
                        this.Data.RequestTops(App.CurrentApp.Api.@GetBrowse("download_ranking").api);
                    }
                    break;
                case "favtops":
                    if (this.Data.FavsData.Count == 0)
                    {
                        this.Data.RequestFavs(App.CurrentApp.Api.@GetBrowse("love_ranking").api);
                    }
                    break;
                case "everyday":
                    if (this.Data.EveryData.Count == 0)
                    {
                        this.Data.RequestEvery();
                    }
                    break;
            }
        }
        private void lbTops_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as ListBox;
            if (lb.SelectedIndex == -1)
            {
                return;
            }

            var selectedItem = lb.SelectedItem as ApiItem;

            App.NavigationWindow.Navigate(new Detail(this.Data.TopsData, selectedItem));
            lb.SelectedIndex = -1;
        }

        private void lbFavs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as ListBox;
            if (lb.SelectedIndex == -1)
            {
                return;
            }

            var selectedItem = lb.SelectedItem as ApiItem;

            App.NavigationWindow.Navigate(new Detail(this.Data.FavsData, selectedItem));
            lb.SelectedIndex = -1;
        }

        private void lbEvery_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as ListBox;
            if (lb.SelectedIndex == -1)
            {
                return;
            }

            var item = (ApiTag)lb.SelectedItem;

            App.NavigationWindow.Navigate(new Search(item.url, item.name));
            lb.SelectedIndex = -1;
        }

        /// <summary>
        /// An empty box only takes focus; otherwise the tag list is cleared and the trimmed,
        /// escaped text replaces "{kw}" in the search URL.
        /// </summary>
        private void bSearch_Click(object sender, RoutedEventArgs e)
        {
            // The check runs before Trim, so text of only spaces passes and is sent as an empty
            // keyword.
            if (string.IsNullOrEmpty(this.tbKey.Text))
            {
                this.tbKey.Focus();
                return;
            }

            this.Data.TagData.Clear();
            this.Data.RequestTag(App.CurrentApp.Api.tag.search.Replace("{kw}", Uri.EscapeDataString(this.tbKey.Text.Trim())), true);
        }

        private void tbKey_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the same search as the button, but an empty box is left without changing
            // focus.
            if (e.Key == Key.Return)
            {
                if (string.IsNullOrEmpty(this.tbKey.Text))
                {
                    return;
                }

                this.Data.TagData.Clear();
                this.Data.RequestTag(App.CurrentApp.Api.tag.search.Replace("{kw}", Uri.EscapeDataString(this.tbKey.Text.Trim())), true);
            }
        }

        private void bSave_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Folder.ImageFolder);
        }

        /// <summary>
        /// Reloads local wallpapers if the manager tab is already selected, then subscribes to
        /// login changes and copies the current login state.
        /// </summary>
        private void CustomPage_Loaded_1(object sender, RoutedEventArgs e)
        {
            var tag = (string)((TabItem)this.TabCtrl.SelectedItem).Tag;
            if (string.Compare("manager", tag) == 0)
            {
                this.Data.RequestLocal();
            }

            Auth.Current.OnLogin += Current_Login;

            this.Data.IsLogin = Auth.Current.Available;
        }

        void Current_Login(Auth sender, Auth.LoginEventArgs args)
        {
            this.Data.IsLogin = Auth.Current.Available;
        }

        private void CustomPage_Unloaded_1(object sender, RoutedEventArgs e)
        {
            // Pairs with the subscription in CustomPage_Loaded_1 so the Auth object does not keep
            // calling this page after it unloads.
            Auth.Current.OnLogin -= Current_Login;
        }

        private void btnSelectFolder_Click(object sender, RoutedEventArgs e)
        {
            this.Data.SelectSaveFolder(true);
        }

        private void btnSelectSure_Click(object sender, RoutedEventArgs e)
        {
            this.Data.SelectSaveFolder(false);
        }

        private void bSerachNo_Click(object sender, RoutedEventArgs e)
        {
            // The search popup is half the width and height of the root window.
            var fw = new SearchControl()
            {
                Width = App.Root.ActualWidth / 2,
                Height = App.Root.ActualHeight / 2
            };
            App.Root.Popup(fw);
        }

        /// <summary>
        /// The upload page's bottom bar is shown only while the upload tab is selected.
        /// </summary>
        private void UploadFrameNavigated(object sender, NavigationEventArgs e)
        {
            if (e.Content is DorreTor.Module.CustomPage)
            {
                var tag = ((TabItem)(TabCtrl.SelectedItem)).Tag;
                if ("upload".Equals(tag))
                {
                    this.UploadContent.Content = ((DorreTor.Module.CustomPage)e.Content).BottomBar;
                }
            }
        }

        private void MenuClick(object sender, RoutedEventArgs e)
        {
            // Opens the button's context menu above the button.
            var menu = ((Button)sender).ContextMenu;
            menu.PlacementTarget = (Button)sender;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            menu.IsOpen = true;
        }

        private void MenuItemClick(object sender, RoutedEventArgs e)
        {
            // The header text goes to GoMore, so menu headers must equal its case labels exactly.
            var item = ((MenuItem)sender).Header.ToString();

            GoMore(item);
        }

        /// <summary>
        /// Matches the label exactly against the known menu entries and navigates or opens a popup;
        /// an unknown label does nothing. Popups are sized as a fraction of the root window.
        /// </summary>
        private void GoMore(string more)
        {
            switch (more)
            {
                case "关于":
                    this.NavigationService.Navigate(new About());
                    break;
                case "反馈":
                    this.NavigationService.Navigate(new Feedback());
                    break;
                case "设置":
                    this.NavigationService.Navigate(new Setup());
                    break;
                case "手机客户端":
                    {
                        this.NavigationService.Navigate(new Client());
                    }
                    break;
                case "壁纸更换历史":
                    {
                        this.NavigationService.Navigate(new History());
                    }
                    break;
                case "求图区":
                    {
                        this.NavigationService.Navigate(new RequestImage());
                    }
                    break;
                case "帮助":
                    {
                        var fw = new FaqWindow()
                        {
                            Width = App.Root.ActualWidth / 1.5,
                            Height = App.Root.ActualHeight / 1.5
                        };
                        App.Root.Popup(fw);
                    }
                    break;
                case "会员业务":
                    // The member entry needs a login; without one a toast is shown and a login is
                    // started instead of the popup.
                    if (Auth.Current.Available)
                    {
                        var fw = new LoginWindow(App.CurrentApp.Api.user.goods)
                        {
                            Width = App.Root.ActualWidth / 1.2,
                            Height = App.Root.ActualHeight / 1.2
                        };
                        App.Root.Popup(fw);
                    }
                    else
                    {
                        Module.Toast.Show("您需要登录才能使用本功能");
                        Auth.Current.Login(null);
                    }
                    break;
                case "下载队列":
                    {
                        this.NavigationService.Navigate(new Downloader());
                    }
                    break;
                default:
                    break;
            }
        }

        private void AutoClick(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Setup(Setup.Tab.Auto));
        }

        /// <summary>
        /// Shows the bottom bar of the page inside the selected upload tab and refreshes it if it
        /// is the history page. Each step swallows its own exceptions, so a tab whose content is
        /// not a CustomPage leaves the bar unchanged.
        /// </summary>
        private void TabUpload_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != sender) return;
            try
            {
                var tabControl = ((TabControl)sender);
                this.UploadContent.Content = ((CustomPage)((ContentControl)((ContentControl)tabControl.SelectedItem).Content).Content).BottomBar;
            }
            catch { }

            try
            {
                var tabControl = ((TabControl)sender);
                var page = ((CustomPage)((ContentControl)((ContentControl)tabControl.SelectedItem).Content).Content);
                if (page is upload.HistoryPage)
                {
                    ((upload.HistoryPage)page).Refresh();
                }
            }
            catch { }
        }
    }
}
