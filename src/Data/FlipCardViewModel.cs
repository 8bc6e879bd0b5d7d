/*
 * Shows the flip-card game's classic and endless rankings and starts a game from them. A load
 * clears both ranking lists and fetches the classic ranking. Its callback adds the records and one
 * trailing action entry, then fetches the endless ranking, so the two requests run one after the
 * other. Clicking an action entry may first ask an anonymous user whether to log in. It deletes
 * cached card images when the stored download time is before today. Download then runs on a
 * background task: it fetches image URLs, saves up to FlipCard.Count images, records the time in
 * the registry and navigates to the page for that mode.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using DorreTor.Api;
using static DorreTor.Api.ApiRoot.ApiGame.ApiFlipCard;
using DorreTor.Game;
using DorreTor.Game.FlipCard;
using DorreTor.Module;
using DorreTor.OAuth;

namespace DorreTor.Data {
    /// <summary>
    /// 翻牌ViewModel
    /// </summary>
    public class FlipCardViewModel : ViewModel {
        /// <summary>
        /// Registry key for the DateTime.Now.Ticks of the last finished image download. It is
        /// compared with today's midnight ticks to decide whether cached images are deleted.
        /// </summary>
        private const string GameFlipcardLasttime = "Game.FlipCard.LastTime";

        /// <summary>
        /// Ranking URL used only in design mode. Its "{type}" placeholder is replaced with "1" for
        /// classic or "2" for endless.
        /// </summary>
        private const string DesignRankingUrl =
            "http://api.wallpaper.example/flipcard_game.php?a=ranking&type={type}&spdy=1&device=LENOVO&uuid=00000000000000000000000000000000&mode=0&client_id=YOUR_CLIENT_ID&device_id=0&model_id=106&size_id=0&channel_id=69975&screen_width=1920&screen_height=1080&bizhi_width=1920&bizhi_height=1080&version_code=22&language=zh-Hans&mac=";

        /// <summary>
        /// 数据集合
        /// </summary>
        public ObservableCollection<object> Data { get; private set; }
        /// <summary>
        /// 翻牌ViewModel
        /// </summary>
        public FlipCardViewModel() {
            // Classic and Endless reach these inner lists by index through dynamic, so entry 0
            // must stay classic and entry 1 endless.
            Data = new ObservableCollection<object> {
                // 支持经典与无尽模式排行查看
                new {Text = "经典模式排行", Width = 313, Height = 113, data = new ObservableCollection<object>()},
                new {Text = "无尽模式排行", Width = 313, Height = 113, data = new ObservableCollection<object>()}
            };
            Title = "翻牌游戏";
        }

        private string _progress;
        /// <summary>
        /// Set from the background download task as "done/total", for example "0/" plus
        /// FlipCard.Count before the first image.
        /// </summary>
        public string Progress {
            set { PropertyChangedBaseEx.Set(this, ref _progress, value, p => p.Progress); }
            get { return _progress; }
        }

        private string _message;
        /// <summary>
        /// Status text set while images are being prepared and cleared when they are done or the
        /// request fails.
        /// </summary>
        public string Message {
            set { PropertyChangedBaseEx.Set(this, ref _message, value, p => p.Message); }
            get { return _message; }
        }

        /// <summary>
        /// 加载
        /// </summary>
        public override void LoadState(object parameter, bool create) {
            // Parameter and create are ignored, so every load fetches both rankings again.
            Refresh();
        }

        private void Refresh() {
            // Clearing first keeps a repeated load from appending the rankings a second time.
            foreach (var item in Data) {
                ((dynamic) item).data.Clear();
            }
            Request();
        }
        /// <summary>
        /// 网络请求
        /// </summary>
        private void Request() {
            // Only the classic request starts here; the endless request is chained from its
            // callback.
            Classic();
        }

        /// <summary>
        /// 经典模式
        /// </summary>
        private void Classic() {
            string url = IsInDesignMode
                             ? DesignRankingUrl
                             : App.CurrentApp.Api.game.flipcard.ranking;
            string requestUrl = url.Replace("{type}", "1");
            JsonParser.ParseUrl<Record[]>(requestUrl, 
                data => {
                    // A failed classic request (null) leaves its list empty with no action entry,
                    // but the endless ranking is still requested.
                    if (data != null) {
                        var list = (ObservableCollection<object>) ((dynamic) Data[0]).data;
                        data.Each(list.Add);
                        // The trailing entry is not a Record, so the click command accepts it, and
                        // its type selects the mode. With zero records its message reads "还没有成绩"
                        // instead of "开始游戏".
                        list.Add(new {type = 1, message = data.Length > 0 ? "开始游戏" : "还没有成绩"});
                    }
                    Endless();
                });
        }
        /// <summary>
        /// 无尽模式
        /// </summary>
        private void Endless() {
            string url = IsInDesignMode
                             ? DesignRankingUrl
                             : App.CurrentApp.Api.game.flipcard.ranking;
            string requestUrl = url.Replace("{type}", "2");
            JsonParser.ParseUrl<Record[]>(requestUrl,
                data => {
                    // On failure the endless list stays empty and has no action entry.
                    if (data == null) return;
                    var list = (ObservableCollection<object>) ((dynamic) Data[1]).data;
                    data.Each(list.Add);
                    list.Add(new { type = 2, message = data.Length > 0 ? "开始游戏" : "还没有成绩" });
                });
        }

        /// <summary>
        /// 条目点击模式
        /// </summary>
        public RelayCommand<object> ItemClickCommand {
            get {
                return new RelayCommand<object>(
                    (item) => {
                        // 强制阻拦
                        if (item is Record) { return; }
                        // Cancel aborts. Yes starts login and does not launch the game. No falls
                        // through and plays without recording the score.
                        if (Auth.Current.Available == false) {
                            MessageBoxResult msgResult = MessageBox.Show(
                                "只有登录后游戏成绩才记录到排名当中。\n登录请选择是，直接开始选择否，关闭选择取消。", "",
                                MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation, MessageBoxResult.Yes);

                            if (msgResult == MessageBoxResult.Cancel) {
                                return;
                            }
                            if (msgResult == MessageBoxResult.Yes) {
                                Auth.Current.Login(null);
                                return;
                            }
                        }
                        Busy = true;
                        // 日期变更后删除以前的图片
                        var lasttime = (long)RegistryHelper.Get(GameFlipcardLasttime, 0L);
                        if (DateTime.Now.Date.Ticks > lasttime) {
                            foreach (var file in FlipCard.GetFlipCardFiles()) {
                                File.Delete(file);
                            }
                        }

                        // The item is the trailing action entry, so its type is 1 or 2.
                        Download((int) ((dynamic) item).type);
                        Busy = false;
                    });
            }
        }

        private void Download(int type) {
            // The synchronous downloads run off the UI thread; Busy changes and navigation are
            // sent back through Dispatcher.Invoke.
            new Task(() => {

                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => Busy = true));
                // Images are fetched only when fewer than FlipCard.Count files are cached;
                // otherwise it goes straight to navigation.
                if (FlipCard.GetFlipCardFiles().Length < FlipCard.Count) {
                    Message = "正在准备图片";
                    var list = JsonParser.ParseUrlSync<string[]>(App.CurrentApp.Api.game.flipcard.images);
                    // Without the list there are no pictures to play with, so the game is not opened.
                    if (list == null) {
                        Message = string.Empty;
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => Busy = false));
                        Toast.Show("请求数据失败，请稍候重试。");
                        return;
                    }
                    // Stops at the shorter of the URL list and FlipCard.Count. If only 5 URLs
                    // arrive and Count is 8, 5 files are saved and the next launch downloads
                    // again.
                    for (var i = 0; i < list.Length && i < FlipCard.Count; i++) {
                        Progress = string.Format("{0}/{1}", i, FlipCard.Count);
                        var url = list[i];
                        // The file name is Common.UserMd5 of the URL with a .jpg extension, inside
                        // the game's image folder.
                        var save = Path.Combine(FlipCard.GetFlipCardFolder(), Common.UserMd5(url, "x2") + ".jpg");
                        Common.SaveImageFromUrlSync(url, save);
                    }
                    // Written only after the loop, so the next date check measures from this
                    // download.
                    RegistryHelper.Set(GameFlipcardLasttime, DateTime.Now.Ticks);
                    Message = string.Empty;
                    Progress = string.Empty;
                }

                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => Busy = false));

                // Type 2 opens the endless page; any other value opens the classic page.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                      new Action(
                                                          () => App.NavigationWindow.Navigate(type == 2
                                                                                                  ? new FlipCardEndless() as object
                                                                                                  : new FlipCardClassic())));
            }).Start();
        }
    }
}
