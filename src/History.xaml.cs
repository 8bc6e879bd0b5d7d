/*
 * Page listing the wallpapers that have been set, newest first, stored as at most 100 items under
 * a settings key. The static Add overloads load the list, drop a matching entry, insert the new
 * one at the front, trim and save. The page reloads from settings on every Loaded. Picking an
 * online item opens Detail over the online entries, while picking a local file sets it as the
 * wallpaper again.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using DorreTor.Api;
using DorreTor.Module;

namespace DorreTor
{
    /// <summary>
    /// 壁纸更换历史：设置过的壁纸，新的在前
    /// </summary>
    public partial class History : CustomPage
    {
        private const string CONFIG_HISTORY = "history.wallpaper";
        private const int MAX = 100;

        public ObservableCollection<ApiItem> Data { get; set; }

        public History()
        {
            InitializeComponent();
            Data = new ObservableCollection<ApiItem>();
            DataContext = this;
            Loaded += History_Loaded;
        }

        private void History_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing before reloading shows entries added while the page was away, without
            // duplicating the earlier ones.
            Data.Clear();
            foreach (var item in Load())
            {
                Data.Add(item);
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;
            if (lb.SelectedIndex == -1)
            {
                return;
            }
            ApiItem item = lb.SelectedItem as ApiItem;
            // Resetting to -1 lets the same item be picked again. The SelectionChanged this raises
            // returns at the -1 check above.
            lb.SelectedIndex = -1;

            if (string.IsNullOrEmpty(item.image.original))
            {
                // 本地文件：再次设为壁纸
                Global.Current.DownloadAndSetup(item);
            }
            else
            {
                // Detail receives only the entries with an original image, together with the
                // picked item.
                App.NavigationWindow.Navigate(new Detail(Data.Where(o => !string.IsNullOrEmpty(o.image.original)), item));
            }
        }

        private static List<ApiItem> Load()
        {
            return Settings.Get(CONFIG_HISTORY, new List<ApiItem>());
        }

        /// <summary>
        /// 记录设置过的壁纸
        /// </summary>
        public static void Add(ApiItem item)
        {
            var list = Load();
            // A matching key and small image remove the older copy, so setting a wallpaper again
            // moves it to the front. Local files have no key, so their path alone decides.
            list.RemoveAll(o => o.key == item.key && o.image.small == item.image.small);
            // 只记录打开详情所需的字段（收藏等状态在详情页重新请求）
            list.Insert(0, new ApiItem { group_id = item.group_id, number = item.number, detail = item.detail, key = item.key, image = item.image });
            if (list.Count > MAX)
            {
                // For example, 101 entries after the insert remove the one at index 100, which is
                // the oldest.
                list.RemoveRange(MAX, list.Count - MAX);
            }
            Settings.Set(CONFIG_HISTORY, list);
        }

        /// <summary>
        /// 记录设置过的本地文件
        /// </summary>
        public static void Add(string file)
        {
            // Only image.small is set, so original stays empty; that is how the selection handler
            // recognises a local file.
            Add(new ApiItem { image = new ApiImage { small = file } });
        }
    }
}
