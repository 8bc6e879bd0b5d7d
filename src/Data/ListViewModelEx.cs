/*
 * Adds three boolean flags and three commands to the base list view model: a refresh that restarts
 * paging, a jump to the Downloader page, and a wallpaper sync. Sync asks its questions on the UI
 * thread, then walks every page from BaseUrl on a BackgroundWorker. When skipping is chosen, it
 * collects only the items whose {key}.jpg is absent from Folder.ImageFolder. On completion it
 * confirms the count and queues one download per item to that same {key}.jpg path, so once those
 * files exist a later skipping sync leaves them out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using DorreTor.Api;
using DorreTor.Module;
using DorreTor.OAuth;

namespace DorreTor.Data
{
    public class ListViewModelEx : ListViewModel
    {
        private bool _isFav;

        private bool _isGuess;

        private bool _isLucky;

        public ListViewModelEx()
        {
        }

        public ListViewModelEx(string url, string name = null)
            : base(url, name)
        {
        }

        public bool IsFav
        {
            set { this.Set(ref _isFav, value, p => p.IsFav); }
            get { return _isFav; }
        }

        public bool IsGuess
        {
            set { this.Set(ref _isGuess, value, p => p.IsGuess); }
            get { return _isGuess; }
        }

        public bool IsLucky
        {
            set { this.Set(ref _isLucky, value, p => p.IsLucky); }
            get { return _isLucky; }
        }

        /// <summary>
        /// Every read of this property builds a new command; only the "refresh" parameter acts, and
        /// any other value does nothing.
        /// </summary>
        public RelayCommand<string> ButtonRefreshClickCommand
        {
            get
            {
                return new RelayCommand<string>(op =>
                {
                    switch (op)
                    {
                        case "refresh":
                            {
                                // Restarts paging from BaseUrl and empties the list, so a refresh
                                // never keeps items from earlier pages. A refresh while a page is
                                // still loading is ignored, as Request would turn it away.
                                if (Busy) return;
                                NextUrl = BaseUrl;
                                Data.Clear();
                                Request(NextUrl);
                            }
                            break;
                    }
                });
            }
        }

        /// <summary>
        /// The parameter is ignored; any click opens the Downloader page in the app's navigation
        /// window.
        /// </summary>
        public RelayCommand<string> ButtonSyncQueueClickCommand
        {
            get
            {
                return new RelayCommand<string>(cmd =>
                {
                    App.NavigationWindow.Navigate(new Downloader());
                });
            }
        }

        public RelayCommand<string> ButtonSyncClickCommand
        {
            get
            {
                return new RelayCommand<string>(op =>
                {
                    Sync();
                });
            }
        }

        private void Sync()
        {
            // Sync stops here, before any prompt or request, when vipAsk returns false.
            if (!Auth.Current.vipAsk("使用同步壁纸")) return;
            // Yes sets skip so items already on disk are left out, No fetches every item, and
            // Cancel ends the sync.
            var ask = MessageBox.Show("如果跳过本地已有壁纸，请选择是（推荐）。\n如果要重新同步所有壁纸，请选择否（耗时）。", "收藏同步", MessageBoxButton.YesNoCancel);
            if (ask == MessageBoxResult.Cancel) return;

            var skip = ask == MessageBoxResult.Yes;

            var worker = new BackgroundWorker();
            // Runs off the UI thread; any exception thrown here reaches RunWorkerCompleted as
            // a.Error instead of a result.
            worker.DoWork += (s, a) =>
            {
                var folder = Folder.ImageFolder;
                var url = BaseUrl;
                var result = new List<ApiItem>();
                do
                {
                    var content = Http.Get(url);
                    var json = JsonParser.Parse<ApiList>(content);
                    if (json != null && json.data != null)
                    {
                        json.data.Each(i =>
                        {
                            // With skip on, an item whose key is 1234 is dropped if 1234.jpg
                            // exists in the folder; for example, a page of 20 items with 15 such
                            // files adds 5.
                            var ignore = skip && File.Exists(Path.Combine(folder, string.Format("{0}.jpg", i.key)));
                            if (!ignore)
                            {
                                result.Add(i);
                            }
                        });
                    }
                    // A null parse result or a page without link sets url empty and ends the loop;
                    // a page with null data but a next link is skipped and paging continues.
                    url = json != null && json.link != null ? json.link.next : string.Empty;
                } while (!string.IsNullOrWhiteSpace(url));
                a.Result = result;
            };
            worker.RunWorkerCompleted += (s, a) =>
            {
                if (a.Error != null)
                {
                    Toast.Show("请求数据失败，请稍候重试。");
                    return;
                }
                var items = a.Result as List<ApiItem>;
                if (items == null)
                {
                    Toast.Show("请求数据失败，请稍候重试。");
                    return;
                }
                if (items.Count == 0)
                {
                    Toast.Show("没有壁纸需要同步。");
                    return;
                }
                // Downloads are queued only after the user confirms the count with OK.
                var found = MessageBox.Show(string.Format("共有{0}张壁纸需要同步。", items.Count), "收藏同步", MessageBoxButton.OKCancel);
                if (found != MessageBoxResult.OK) return;

                var folder = Folder.ImageFolder;
                items.Each(i =>
                {
                    // The target path matches the one tested in DoWork; the original image is
                    // downloaded, and the small one is kept as the thumbnail.
                    var ho = HttpDownloader.Current.Create(new Uri(i.image.original), Path.Combine(folder, string.Format("{0}.jpg", i.key)),
                        HttpOperation.HttpOperationType.Wallpaper);
                    ho.Thumb = i.image.small;
                });
                Toast.Show("壁纸已经加入到同步队列中了。");
            };
            worker.RunWorkerAsync();
        }
    }
}
