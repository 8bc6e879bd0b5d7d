/*
 * Shows a special collection fetched from a URL, with an ad control placed in the app's shared ad
 * panel while the page is loaded. Only the url constructor wires Loaded and Unloaded. The first
 * Loaded creates the ad control, and the data request starts once that control has itself loaded.
 * Picking an item opens Detail with the whole list. VIP users can queue every item of every page
 * for download into the image folder.
 */
namespace DorreTor {
    using GalaSoft.MvvmLight.Messaging;
    using DorreTor.Api;
    using DorreTor.Data;
    using DorreTor.Module;
    using DorreTor.OAuth;
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;

    public partial class Specials : CustomPage
    {

        /// <summary>
        /// First-page URL, used both for the displayed request and as the start of the batch
        /// download.
        /// </summary>
        private string mUrl;

        /// <summary>
        /// Created on the first Loaded and kept, so later loads re-add the same control instead of
        /// requesting again.
        /// </summary>
        private AdControl AdCtrl;

        /// <summary>
        /// Set once the user confirms and never cleared here, so the batch download runs at most
        /// once per page instance.
        /// </summary>
        private bool downloadStarted;

        private Data.SpecialsData Data { get; set; }

        public Specials() 
        {
            this.InitializeComponent();
            this.Data = (new Data.SpecialsData());
            base.DataContext = this.Data;
        }

        protected override void Release()
        {
            this.Data.Destroy();
        }

        public Specials(string url, string title = null) : this() 
        {
            mUrl = url;
            this.Data.Title = title;
            this.Loaded += new RoutedEventHandler(this.Specials_Loaded);
            this.Unloaded += new RoutedEventHandler(this.Specials_Unloaded);
        }

        private void Specials_Unloaded(object sender, RoutedEventArgs e) 
        {
            // Removes only this page's control from the shared panel.
            App.Root.AdPanel.Children.Remove(this.AdCtrl);
        }

        private void Specials_Loaded(object sender, RoutedEventArgs a) 
        {
            // Back from another page: the ad taken out on Unloaded goes back in, nothing is requested again.
            if (this.AdCtrl != null)
            {
                App.Root.AdPanel.Children.Add(this.AdCtrl);
                return;
            }
            this.AdCtrl = new AdControl();
            this.AdCtrl.HorizontalAlignment = HorizontalAlignment.Right;
            this.AdCtrl.VerticalAlignment = VerticalAlignment.Top;
            this.AdCtrl.Margin = new Thickness(150.0, 0.0, 150.0, 0.0);
            App.Root.AdPanel.Children.Add(this.AdCtrl);
            // Declared before assignment so the delegate can unsubscribe itself, and the request
            // runs once even if the control loads again.
            RoutedEventHandler adLoaded = null;
            this.AdCtrl.Loaded += adLoaded = delegate(object s, RoutedEventArgs e) {
                this.AdCtrl.Loaded -= adLoaded;
                // The ad stays hidden until the data arrives and is reset only if the response
                // carried ads.
                this.AdCtrl.AdHide();
                this.Data.request(this.mUrl, delegate {
                    if ((this.Data.Ad != null) && (this.Data.Ad.Count > 0))
                    {
                        this.AdCtrl.AdReset();
                    }
                });
                // Copies the page's ads into the control; it returns false when there are none.
                this.AdCtrl.AdShowing += delegate(AdControl adc) {
                    if ((this.Data.Ad != null) && (this.Data.Ad.Count > 0))
                    {
                        adc.AdData.Clear();
                        foreach (AdData d in this.Data.Ad)
                        {
                            adc.AdData.Add(d);
                        }
                        return true;
                    }
                    return false;
                };
            };
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection re-raises this event; the -1 guard ends that second call.
            if (this.listbox.SelectedIndex != -1)
            {
                ApiItem item = this.listbox.SelectedItem as ApiItem;
                App.NavigationWindow.Navigate(new Detail(this.Data.Data, item));
                this.listbox.SelectedIndex = -1;
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            App.NavigationWindow.GoBack();
        }


        private void Download(object sender, RoutedEventArgs e)
        {
            if (!this.downloadStarted)
            {
                if (!Auth.Current.IsVip)
                {
                    Toast.Show("本功能只有VIP会员才能使用。");
                }
                else
                {
                    MessageBoxResult result = MessageBox.Show("将专题批量下载到本地文件夹", "批量下载", MessageBoxButton.YesNo);
                    if (result == MessageBoxResult.Yes)
                    {
                        this.downloadStarted = true;
                        this.Download(this.mUrl);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the paged list recursively: each page queues its items, then requests link.next.
        /// The toast appears only after a page with no next link. For example, page 1 pointing to
        /// page 2, and page 2 with an empty next link, gives two requests and one toast. A null
        /// list or null data ends the walk silently.
        /// </summary>
        private void Download(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                JsonParser.ParseUrl<ApiList>(url, delegate(ApiList list) {
                    if (list != null && list.data != null)
                    {
                        HttpDownloader instance = HttpDownloader.Current;
                        string imageFolder = Folder.ImageFolder;
                        foreach (ApiItem item in list.data)
                        {
                            string fileName = System.IO.Path.Combine(imageFolder, item.key + ".jpg");
                            // A server key such as "..\x" resolves outside the image folder and is
                            // skipped, as is any file that already exists.
                            if (IsInFolder(imageFolder, fileName) && !File.Exists(fileName))
                            {
                                instance.Create(new Uri(item.image.original), fileName, HttpOperation.HttpOperationType.Wallpaper);
                            }
                        }
                        if (list.link == null || string.IsNullOrEmpty(list.link.next))
                        {
                            Toast.Show("下载任务增加到下载队列中了。");
                        }
                        else
                        {
                            this.Download(list.link.next);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Normalises the folder to a full path with exactly one trailing separator, so "C:\Img"
        /// does not match "C:\Images\a.jpg". An empty folder means the current directory. The
        /// comparison ignores case. Any exception from path resolution, such as invalid characters,
        /// gives false.
        /// </summary>
        private static bool IsInFolder(string folder, string path)
        {
            try
            {
                string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                    .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                    + System.IO.Path.DirectorySeparatorChar;
                string full = System.IO.Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
