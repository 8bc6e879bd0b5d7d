/*
 * Shows a list of game entries loaded page by page from a JSON API, and can open an entry's
 * details or start its puzzle. On first creation, LoadState takes the title and the first page URL
 * from a dynamic parameter. RequestAsync appends each page's items to Data and stores the
 * next-page link, which LoadingMoreCommand follows. Busy acts as the guard that allows only one
 * page request at a time.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using DorreTor.Api;
using DorreTor.Game;
using DorreTor.Module;

namespace DorreTor.Data {
    /// <summary>
    /// 游戏选择界面
    /// </summary>
    public class GameListViewModel : ViewModel {
        /// <summary>
        /// 数据集合
        /// </summary>
        public ObservableCollection<object> Data { get; set; }
        /// <summary>
        /// 游戏选择界面
        /// </summary>
        public GameListViewModel() {
            Data = new ObservableCollection<object>();
            // In design mode a sample page is loaded so the designer shows data.
            if (IsInDesignMode) {
                RequestAsync(
                   @"http://api.wallpaper.example/android_v3.php?a=puzzle&spdy=1&device=google%28Nexus+7%29&uuid=00000000000000000000000000000000&mode=1&client_id=YOUR_CLIENT_ID&device_id=0&model_id=105&size_id=0&channel_id=1&screen_width=800&screen_height=1280&bizhi_width=1920&bizhi_height=1280&version_code=50&language=zh-CN&mac=&original=0&type=swap");
            }
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        public override void LoadState(object parameter, bool create) {
            // Only on creation, so returning to the page neither reloads nor duplicates items.
            if (create) {
                Title = ((dynamic) parameter).name;
                RequestAsync(((dynamic) parameter).url);
            }
        }

        private void RequestAsync(string url) {
            // A null or blank nextUrl (before the first response or after the last page) ends
            // paging. Busy blocks overlapping requests.
            if (Busy || string.IsNullOrWhiteSpace(url)) {
                return;
            }
            Busy = true;
            JsonParser.ParseUrl<ApiList>(url, list => {
                // Busy is cleared before the null check, so a failed request leaves nextUrl
                // unchanged and the same page can be retried.
                Busy = false;
                if (list != null) {
                    list.data.Each(Data.Add);
                    // 暂存加载状态
                    nextUrl = list.link != null ? list.link.next : null;
                }
            });
        }

        private string nextUrl;
        /// <summary>
        /// 正在加载
        /// </summary>
        public RelayCommand LoadingMoreCommand {
            get { return new RelayCommand(() => RequestAsync(nextUrl)); }
        }

        /// <summary>
        /// 条目选择
        /// </summary>
        public RelayCommand<object> ItemClickCommand {
            get {
                return new RelayCommand<object>(
                    (obj) => {
                        var item = obj as ApiItem;
                        if (item != null) {
                            // Detail receives every ApiItem loaded so far along with the clicked
                            // one.
                            App.NavigationWindow.Navigate(new Detail(Data.OfType<ApiItem>(), item));
                        }
                    });
            }
        }
        /// <summary>
        /// 按钮点击
        /// </summary>
        public RelayCommand<object> ButtonClickCommand {
            get {
                return new RelayCommand<object>(
                    (obj) => {
                        var item = obj as ApiItem;
                        if (item != null) {
                            // Busy is shared with paging, so a puzzle cannot start while a page is
                            // loading.
                            if (Busy) {
                                return;
                            }
                            Busy = true;

                            var puzzleInfo = new PuzzleInfo(item.key, item.image.big) {
                                Type = item.puzzle.type
                            };

                            // Go receives a callback that clears Busy again.
                            puzzleInfo.Go(() => Busy = false);

                            Busy = false;
                        }
                    });
            }
        }
    }
}
