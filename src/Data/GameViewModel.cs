/*
 * Fills the five sections of the game page from a chain of JSON requests and reacts to clicks on
 * their items. Refresh clears every section, sets Busy and starts the chain: the home prize list
 * callback requests the hot practice lists, whose callback requests the user's prizes, and that
 * last callback clears Busy. Each callback starts the next request even when its own response is
 * null, so Busy is released once the chain ends. LoadState and SaveState attach and detach a login
 * handler that reruns the chain. The item and button commands pick their action from the runtime
 * type of the clicked object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using GalaSoft.MvvmLight.Command;

using DorreTor.Api;
using DorreTor.Game;
using DorreTor.Module;
using DorreTor.OAuth;

using GalaSoft.MvvmLight.Messaging;

namespace DorreTor.Data
{
    /// <summary>
    /// Represents the view model for the game page.
    /// </summary>
    public class GameViewModel : ViewModel
    {

        #region Collections

        /// <summary>
        /// Gets the sections shown on the game page.
        /// </summary>
        public ObservableCollection<dynamic> Data
        {

            // Assigned only in the constructor, so the view binds to one collection whose five
            // entries never change.
            get;
            private set;

        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GameViewModel"/> class.
        /// </summary>
        public GameViewModel()
        {

            // The callbacks read these sections by index and assign each data member to a typed
            // collection, so the order and element types must stay as listed; swapping two entries
            // makes the dynamic conversion fail at run time.
            Data = new ObservableCollection<dynamic>()
            {
                new { title = "有奖拼图", width = 263, height = 263, data = new ObservableCollection<ApiGamePrizeItem>() },
                new { title = "热门练手区(交换式)", width = 313, height = 113, data = new ObservableCollection<ApiItem>() },
                new { title = "热门练手区(魔方式)", width = 313, height = 113, data = new ObservableCollection<ApiItem>() },
                new { title = "热门练手区(华容道式)", width = 313, height = 113, data = new ObservableCollection<ApiItem>() },
                new { title = "我的奖品", width = 313, height = 113, data = new ObservableCollection<ApiGamePrizeMineItem>() }
            };

            Title = "拼图游戏";
        }

        #endregion

        #region ViewModel Members

        /// <summary>
        /// Detaches the handler that LoadState attached, so a page that is no longer shown does not
        /// reload when the user logs in.
        /// </summary>
        public override void SaveState(bool destroy)
        {

            Auth.Current.OnLogin -= Current_Login;

        }

        public override void LoadState(object parameter, bool create)
        {
            // _isLogin holds the login state from when the last chain started, so returning to a
            // cached page reloads it only if the user has logged in or out since then.
            if (create || _isLogin != Auth.Current.Available)
            {
                Refresh();
            }

            // The page is reloaded on each later login while it is active.
            Auth.Current.OnLogin += Current_Login;

        }

        private void Current_Login(Auth sender, Auth.LoginEventArgs args)
        {
            Refresh();
        }

        //获取首页（有奖拼图、练手列表、我的奖品）
        private void Home(string home = null)
        {
            // A non-null argument replaces the URL from the app's API settings; the response is
            // passed to GetPrizeList.
            JsonParser.ParseUrl<ApiGamePrizeList>(home ?? App.CurrentApp.Api.game.puzzle.@event.home, GetPrizeList);
        }

        //获取练习(交换式、魔方式、华容道式)列表
        private void Hot(string hot = null)
        {
            JsonParser.ParseUrl<ApiGamePrize>(hot ?? App.CurrentApp.Api.game.puzzle.@event.hot, GetPuzzleList);
        }

        //获取我的奖品
        private void Mine(string mine = null)
        {
             JsonParser.ParseUrl<ApiGamePrizeMineItem[]>(mine ?? App.CurrentApp.Api.game.puzzle.@event.user, GetMyPrize);
        }

        private bool _isLogin = false;
        private void Request()
        {
            Home();
            // The state is recorded when the chain starts, not when it finishes, so LoadState
            // compares against the state the data was requested under.
            _isLogin = Auth.Current.Available;        
        }

        /// <summary>
        /// 获取游戏列表
        /// </summary>
        private void Refresh()
        {
            // Every section is cleared before the reload because the callbacks only append.
            // Skipping the clear would duplicate items on each refresh. For the same reason a
            // refresh while a chain or a puzzle is under way is turned away; GetMyPrize frees it.
            if (Busy) return;
            Busy = true;
            foreach (var item in Data)
                item.data.Clear();
            // Only the first request is sent here; each later request is started by the callback
            // before it.
            Request();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Gets the command that refresh the game.
        /// </summary>
        public RelayCommand<string> AppBarClickCommand
        {
            get
            {
                // A new command is built on each get; only the "refresh" parameter does anything,
                // and that refresh is ignored while Busy is set.
                return new RelayCommand<string>
                    (op =>
                    {
                        switch (op)
                        {

                            case "refresh":
                                Refresh();
                                break;

                            default:
                                break;

                        }
                    });
            }
        }

        /// <summary>
        /// Gets the command that handles a click on an item.
        /// </summary>
        public RelayCommand<dynamic> ItemClickCommand
        {
            get
            {
                // Checks run in order: prize items, then practice items, then the user's own
                // prizes; any other object is ignored.
                return new RelayCommand<dynamic>
                    (obj =>
                    {
                        //有奖 
                        var prizeItem = obj as ApiGamePrizeItem;
                        if (prizeItem != null)
                        {
                            App.NavigationWindow.Navigate(new GamePrizePage(), new
                            {
                                url = prizeItem.api,
                                title = prizeItem.name
                            });
                            return;
                        }
                        //交换式/魔方式/华容道式
                        var item = obj as ApiItem;
                        if (item != null)
                        {
                            // Only entries without a puzzle open the list page, with dlview as its
                            // URL and key as its title; clicking an item that has a puzzle does
                            // nothing here, since ButtonClickCommand starts the puzzle.
                            if (item.puzzle == null)
                            {
                                App.NavigationWindow.Navigate(new GameListPage(), new
                                {
                                    url = item.dlview,
                                    title = item.key
                                });
                            }
                            return;
                        }
                        //我的奖品
                        var prizeMineItem = obj as ApiGamePrizeMineItem;
                        if (prizeMineItem != null)
                        {
                            // An entry with no api, such as the "需要登录" placeholder from
                            // GetMyPrize, starts a login when the user is logged out; after login,
                            // Current_Login reloads the page.
                            if (string.IsNullOrEmpty(prizeMineItem.api))
                                if (!Auth.Current.Available) Auth.Current.Login(null);
                           
                        }
                    });
            }
        }
        /// <summary>
        /// Handles item buttons: prize items open the prize page, practice items start a puzzle,
        /// and the user's prizes show their details in a message box.
        /// </summary>
        public RelayCommand<dynamic> ButtonClickCommand
        {
            get
            {
                return new RelayCommand<dynamic>
                    (obj =>
                    {
                        //有奖
                        var prizeItem = obj as ApiGamePrizeItem;
                        if (prizeItem != null)
                        {
                            App.NavigationWindow.Navigate(new GamePrizePage(), new
                            {
                                url = prizeItem.api,
                                title = prizeItem.name
                            });
                            return;
                        }
                        var item = obj as ApiItem;
                        if (item != null)
                        {
                            // Busy guards against starting a second puzzle while one is being
                            // prepared, or while the page loads. The Go callback resets it.
                            if (Busy) return;
                            Busy = true;
                            // The puzzle is built from the item's key and large image, with the
                            // type taken from its puzzle.
                            var puzzleInfo = new PuzzleInfo(item.key, item.image.big) { Type = item.puzzle.type };                           
                            puzzleInfo.Go(() =>
                                          {
                                              Busy = false;
                                              // Recipients registered for the "game" token get
                                              // items that have a puzzle, and those registered for
                                              // "list" get the rest.
                                              Messenger.Default.Send(item, item.puzzle == null ? "list" : "game");                                          
                                          });
                            return;
                        }
                        var prizeMineItem = obj as ApiGamePrizeMineItem;
                        if (prizeMineItem != null)
                        {
                            if (Busy)
                                return;
                            Busy = true;
                            // Busy is cleared first in the callback, so a null or rejected result
                            // still releases it.
                            JsonParser.ParseUrl<ApiGamePrizeMineItem.Result>(prizeMineItem.api, result =>
                            {
                                Busy = false;
                                if (result == null) return;
                                // When HandleApiResult returns false, no details are shown.
                                if (!Common.HandleApiResult(result))
                                {
                                    return;
                                }
                                // Only fields that are not blank are listed, one per line; a
                                // result with just card and pass set shows two lines.
                                var text = new List<string>();
                                if (!string.IsNullOrWhiteSpace(result.card))
                                    text.Add(string.Format("卡号：{0}", result.card));
                                if (!string.IsNullOrWhiteSpace(result.pass))
                                    text.Add(string.Format("密码：{0}", result.pass));
                                if (!string.IsNullOrWhiteSpace(result.value))
                                    text.Add(string.Format("面值：{0}", result.value));
                                if (!string.IsNullOrWhiteSpace(result.expires))
                                    text.Add(string.Format("有效期：{0}", result.expires));
                                // The prize name is the message box caption.
                                MessageBox.Show(string.Join("\n", text), result.name);
                            });
                        }

                    });
            }
        }

        #endregion

        #region Method

        private void GetPrizeList(ApiGamePrizeList data)
        {
            //有奖
            if (data != null)
            {
                // The dynamic section data becomes the typed collection that the response items
                // are added to.
                ObservableCollection<ApiGamePrizeItem> recommended = Data[0].data;
                data.data.Each(recommended.Add);
                
                #region 处理标题
                // The title changes only when the notice has text; otherwise it keeps its current
                // value.
                if (data.notice != null)
                {
                    if (!string.IsNullOrWhiteSpace(data.notice.show_text))
                    {
                        // start_time and end_time are read as Unix seconds and compared to
                        // DateTime.UtcNow. For example, 86400 becomes 1970-01-02 00:00 UTC.
                        var start = new DateTime(1970, 1, 1).AddSeconds(data.notice.start_time);
                        var end = new DateTime(1970, 1, 1).AddSeconds(data.notice.end_time);
                        var now = DateTime.UtcNow;
                        // Both bounds are inclusive: the notice shows from the exact start second
                        // through the exact end second, and "拼图游戏" is shown at any other time.
                        Title = now >= start && now <= end ? string.Format("拼图游戏（{0}）", data.notice.show_text) : "拼图游戏";
                    }
                }

                #endregion
            }
            // Called even when data is null, so the chain goes on and Busy is still cleared at the
            // end.
            Hot();
        }
        private void GetPuzzleList(ApiGamePrize data)
        {
            if (data != null)
            {   
                //交换式
                ObservableCollection<ApiItem> popularSwap = Data[1].data;               
                data.swap.Each(popularSwap.Add);
              
                // Each section ends with a "more" entry whose dlview is the full list URL for its
                // kind; ItemClickCommand opens the list page with it.
                popularSwap.Add(new ApiItem { detail = "更多交换式", key = "交换式", dlview = data.urls.swap });

                //魔方式
                ObservableCollection<ApiItem> popularMagic = Data[2].data;              
                data.magic.Each(popularMagic.Add);              
                popularMagic.Add(new ApiItem { detail = "更多魔方式", key = "魔方式", dlview = data.urls.magic });

                //华容道式
                ObservableCollection<ApiItem> popularRoad = Data[3].data;
                data.road.Each(popularRoad.Add);
                popularRoad.Add(new ApiItem() { detail = "更多华容道式", key = "华容道式", dlview = data.urls.road });
            }
            // Called whatever the response, so the last callback always runs.
            Mine();
        }
        private void GetMyPrize(ApiGamePrizeMineItem[] data)
        {
            // This is the end of the chain that Refresh started, so the page can be refreshed
            // again.
            Busy = false;
            ObservableCollection<ApiGamePrizeMineItem> prize = Data[4].data;
            if (data != null)
                data.Each(prize.Add);
            // An empty section gets one placeholder: "还没有获奖" when logged in and "需要登录" when logged
            // out; for example, a null response while logged out leaves only the "需要登录" entry, and
            // clicking it starts a login.
            if (prize.Count == 0)
                prize.Add(Auth.Current.Available
                            ? new ApiGamePrizeMineItem { name = "还没有获奖" }
                            : new ApiGamePrizeMineItem { name = "需要登录" });
        }
        #endregion

    }

}
