/*
 * Lists the signed-in user's favourite wallpapers from the user.love endpoint through a FavData
 * list and opens Detail for a chosen item. For VIP users it can also download the favourites into
 * the local image folder. The page listens to Auth's login event only while it is loaded and goes
 * back when a logout is reported. On each load it consumes Auth's refresh flag, so the list is
 * reloaded after favourites changed elsewhere.
 */
using DorreTor.Api;
using DorreTor.Data;
using DorreTor.Module;
using DorreTor.OAuth;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace DorreTor.OAuth
{
    /// <summary>
    /// FavPage.xaml 的交互逻辑
    /// </summary>
    public partial class FavPage : CustomPage
    {
        private FavData Data { get; set; }

        public FavPage()
        {
            InitializeComponent();

            Data = new FavData();
            Data.Request(App.CurrentApp.Api.user.love);

            DataContext = Data;

            Loaded += FavPage_Loaded;
            Unloaded += FavPage_Unloaded;
        }

        protected override void Release()
        {
            // Hands cleanup of the list's data to FavData.
            Data.Destroy();
        }

        private void FavPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing here stops the long-lived Auth instance from calling into a page that
            // is off screen.
            Auth.Current.OnLogin -= Current_Login;
        }

        private void FavPage_Loaded(object sender, RoutedEventArgs e)
        {
            Auth.Current.OnLogin += Current_Login;

            // A favourite changed in Detail since the list was read.
            if (Auth.Current.RequestRefrash)
            {
                Refresh_Click(null, null);
            }
        }

        private void Current_Login(Auth sender, Auth.LoginEventArgs args)
        {
            // Only Logout matters: the list belongs to the user who left, so the page navigates
            // back.
            if (args.Status == Auth.LoginEventArgs.LoginStatus.Logout)
            {
                btnBack_Click(null, null);
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // Cleared before requesting so the old items do not remain beside the reloaded ones.
            Data.Data.Clear();
            Data.Request(App.CurrentApp.Api.user.love);
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            App.NavigationWindow.GoBack();
        }

        /// <summary>
        /// Resetting SelectedIndex to -1 lets the same item be picked again. That reset raises this
        /// handler once more, and the -1 check ends it.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox.SelectedIndex == -1)
            {
                return;
            }

            var data = listBox.SelectedItem as ApiItem;

            // Detail gets the whole list as well as the chosen item.
            App.NavigationWindow.Navigate(new Detail(Data.Data.OfType<ApiItem>(), data));

            listBox.SelectedIndex = -1;
        }
        /// <summary>
        /// Non-VIP users get a toast. Otherwise sync_state decides: a null reply is ignored, a
        /// refusal shows its info, and a go-ahead asks before downloading.
        /// </summary>
        private void Sync(object sender, RoutedEventArgs e)
        {
            if (!Auth.Current.IsVip)
            {
                Toast.Show("本功能只有VIP会员才能使用。");
                return;
            }
            JsonParser.ParseUrl<ApiSync>(App.CurrentApp.Api.user.sync_state, state => 
            {
                if (state == null)
                {
                    return;
                }

                if (!state.sync)
                {
                    Toast.Show(state.info);
                    return;
                }

                if (MessageBox.Show("将您收藏的壁纸同步到本地文件夹。", "壁纸同步", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Sync(false);
                }
            });
        }

        /// <summary>
        /// Queues one wallpaper download per entry to ImageFolder/key.jpg. With overwrite false,
        /// files already present are skipped, so a repeated sync fetches only new ones. An empty or
        /// refused reply does nothing.
        /// </summary>
        private void Sync(bool overwrite)
        {
            JsonParser.ParseUrl<ApiSync>(App.CurrentApp.Api.user.sync, state =>
            {
                if (state == null || !state.sync || state.data == null || state.data.Length == 0)
                {
                    return;
                }

                HttpDownloader http = HttpDownloader.Current;
                string folder = Folder.ImageFolder;

                foreach (var o in state.data)
                {
                    string path = Path.Combine(folder, o.key + ".jpg");
                    if (overwrite || !File.Exists(path))
                    {
                        http.Create(new Uri(o.url), path, HttpOperation.HttpOperationType.Wallpaper);
                    }
                }
            });
        }
    }
}
