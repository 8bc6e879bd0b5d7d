/*
 * Drives a prize-puzzle event page: it fetches one event from a JSON address and spreads it over
 * four bound panes, the event detail and three ranking boards. LoadState supplies the title and
 * address on first creation and calls Refresh, which empties every pane before Request fills them
 * again from the parsed reply. Recorder appends one closing prompt row to each board, chosen by
 * whether the board is empty and whether the event has expired. A single Busy flag is set by
 * loading and by the puzzle launches, and Refresh, Request and item clicks are ignored while it is
 * set. The click and replay commands read the event back from the first pane's first entry.
 */
#region using

using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using GalaSoft.MvvmLight.Command;
using DorreTor.Api;
using DorreTor.Game;
using DorreTor.Module;

#endregion

namespace DorreTor.Data
{
    /// <summary>
    /// The view model behind the event page; Title and Busy come from the ViewModel base and are
    /// shared by loading and puzzle launches.
    /// </summary>
    public class GamePrizeViewModel : ViewModel
    {
        #region 对象属性

        /// <summary>
        /// 近期活动列表地址
        /// </summary>
        private string _url;

        /// <summary>
        /// 界面数据
        /// </summary>
        public ObservableCollection<object> Data { get; set; }

        #endregion

        #region 构造函数

        public GamePrizeViewModel()
        {
            // Pane order is fixed: index 0 holds the event detail, and indexes 1 to 3 hold the
            // swap, magic and road boards, which Request passes to Recorder as types 1, 2 and 3.
            // Request and the commands index Data by these positions, so reordering the panes
            // breaks them.
            Data = new ObservableCollection<object>
                {
                    new Item<ApiGamePrizeItem>
                        {
                            title = "有奖拼图",
                            width = 513,
                            height = 513,
                        },
                    new Item<ApiGamePrizeItem.Ranking.Record>
                    {
                        title = "交换式",
                        width = 313,
                        height = 113,
                    },
                    new Item<ApiGamePrizeItem.Ranking.Record>
                    {
                        title = "魔方式",
                        width = 313,
                        height = 113,
                    },
                    new Item<ApiGamePrizeItem.Ranking.Record>
                    {
                        title = "华容道式",
                        width = 313,
                        height = 113,
                    }
                };

            // Only in the designer is a fixed sample address loaded at once, so the layout shows
            // data; at run time the address comes from LoadState.
            if (IsInDesignMode)
            {
                _url = "http://api.puzzle-host.example/puzzle_event.php?a=detail&event_id=14&day=2014-07-08&client_id=1001&version_code=50&screen_width=800";
                Request();
            }
        }

        public override void LoadState(dynamic parameter, bool create)
        {
            // Runs only when the page is first created; on a return visit the loaded panes are
            // kept and nothing is requested. Title shows the passed name until the reply's name
            // replaces it.
            if (create)
            {
                Title = parameter.name;
                _url = parameter.url;
                Refresh();
            }
        }

        #endregion

        #region 对象方法

        /// <summary>
        /// 向某个区域，投递数据
        /// </summary>
        /// <param name="adapter"></param>
        /// <param name="list"></param>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <param name="expired"></param>
        public void Recorder(ObservableCollection<ApiGamePrizeItem.Ranking.Record> adapter,
            ApiGamePrizeItem.Ranking.Record[] list, string name, int type, bool expired)
        {
            // Each call adds exactly one closing row, which carries the mode type but no user; an
            // empty board of an expired event gets a note that there is no ranking data.
            if (list.Length == 0)
            {
                if (expired)
                {
                    adapter.Add(new ApiGamePrizeItem.Ranking.Record
                    {
                        type = type,
                        info = "没有排行数据"
                    });
                    return;
                }
            }

            // An empty board of an open event invites a first attempt, e.g. name "交换" gives
            // "还没成绩，我要挑战交换式。".
            if (list.Length == 0)
            {
                adapter.Add(new ApiGamePrizeItem.Ranking.Record
                {
                    type = type,
                    info = string.Format("还没成绩，我要挑战{0}式。", name)
                });
                return;
            }

            // A board with entries whose event has expired gets an "event over" row instead of an
            // invitation.
            if (expired)
            {
                adapter.Add(new ApiGamePrizeItem.Ranking.Record
                {
                    type = type,
                    info = "活动已结束",
                });
                return;
            }

            // Filled board, open event: the row invites another attempt, e.g. "我要挑战魔方式" for name
            // "魔方".
            adapter.Add(new ApiGamePrizeItem.Ranking.Record
            {
                type = type,
                info = string.Format("我要挑战{0}式", name),
            });
        }

        /// <summary>
        /// 刷新
        /// </summary>
        public void Refresh()
        {
            // A refresh while a request or a puzzle is under way is turned away, as Request would
            // be, so the boards are not emptied with nothing to fill them again.
            if (Busy)
            {
                return;
            }

            // dynamic is needed because each pane is an Item of a different element type; clearing
            // first keeps a refresh from appending a second copy of the event and its rankings.
            foreach (dynamic obj in Data)
            {
                obj.data.Clear();
            }

            Request();
        }

        private void Request()
        {
            // Busy blocks overlapping requests.
            if (Busy || string.IsNullOrWhiteSpace(_url))
            {
                return;
            }

            // Set before the asynchronous parse so a second Refresh or a click during the load is
            // ignored.
            Busy = true;
            JsonParser.ParseUrl<ApiGamePrizeItem>(_url, data =>
            {
                if (data != null)
                {
                    Title = data.name;
                    // dynamic reaches the typed data collection of each Item. On each board the
                    // ranking rows are copied first, so Recorder's prompt row lands after them.
                    ObservableCollection<ApiGamePrizeItem> detail = ((dynamic)Data[0]).data;
                    detail.Add(data);

                    ObservableCollection<ApiGamePrizeItem.Ranking.Record> swap = ((dynamic)Data[1]).data;
                    data.ranking.swap.Each(swap.Add);
                    Recorder(swap, data.ranking.swap, "交换", 1, data.expired);

                    ObservableCollection<ApiGamePrizeItem.Ranking.Record> magic = ((dynamic)Data[2]).data;
                    data.ranking.magic.Each(magic.Add);
                    Recorder(magic, data.ranking.magic, "魔方", 2, data.expired);

                    ObservableCollection<ApiGamePrizeItem.Ranking.Record> road = ((dynamic)Data[3]).data;
                    data.ranking.road.Each(road.Add);
                    Recorder(road, data.ranking.road, "华容道", 3, data.expired);
                }

                // Reset on every callback, also when data is null, so a failed load does not leave
                // the page blocked; the panes then stay empty.
                Busy = false;
            });
        }

        #endregion

        #region 命令属性

        /// <summary>
        /// Appbar菜单点击命令
        /// </summary>
        public RelayCommand<string> AppBarClickCommand
        {
            get
            {
                // A new command is built on each get; only the "refresh" parameter acts, and other
                // values are ignored.
                return new RelayCommand<string>(op =>
                    {
                        if ("refresh".Equals(op))
                        {
                            Refresh();
                        }
                    });
            }
        }

        public RelayCommand<ApiGamePrizeItem> AdCommand
        {
            get
            {
                return new RelayCommand<ApiGamePrizeItem>(o =>
                {
                    // Only links that parse as absolute http or https addresses are opened through
                    // Process.Start; empty, relative or other-scheme values do nothing.
                    if (!string.IsNullOrWhiteSpace(o.sponsor_link))
                    {
                        Uri link;
                        if (Uri.TryCreate(o.sponsor_link, UriKind.Absolute, out link) &&
                            (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
                        {
                            Process.Start(link.AbsoluteUri);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// 记录点击
        /// </summary>
        public RelayCommand<object> ItemClickCommand
        {
            get
            {
                return new RelayCommand<object>(o =>
                {
                    // Clicks are ignored while loading or while a puzzle is running; the event
                    // itself comes from the detail pane that Request filled.
                    if (Busy)
                    {
                        return;
                    }

                    var item = ((dynamic)Data[0]).data[0] as ApiGamePrizeItem;
                    if (item == null)
                    {
                        return;
                    }

                    if (!item.IsActive)
                    {
                        Toast.Show("活动已结束。");
                        return;
                    }

                    // The clicked object is either an event item, which starts its own puzzle when
                    // it has one, or a ranking row.
                    var prize = o as ApiGamePrizeItem;
                    if (prize != null)
                    {
                        if (string.IsNullOrWhiteSpace(prize.puzzle))
                        {
                            return;
                        }

                        // Busy stays true until Go calls back, blocking further clicks and
                        // refreshes meanwhile.
                        Busy = true;
                        new PuzzleInfo(prize.key, prize.puzzle)
                        {
                            Name = prize.name,
                        }.Match().Go(() =>
                        {
                            Busy = false;
                        });
                        return;
                    }

                    var record = o as ApiGamePrizeItem.Ranking.Record;
                    if (record != null)
                    {
                        // Rows with a user are ignored here; rows without one, such as Recorder's
                        // prompt rows, start the event puzzle in that row's mode type.
                        if (record.user != null)
                        {
                            return;
                        }

                        Busy = true;
                        new PuzzleInfo(item.key, item.puzzle)
                        {
                            Type = record.type,
                            Name = item.name,
                        }.Match().Go(() =>
                        {
                            Busy = false;
                        });
                    }
                });
            }
        }

        public RelayCommand<ApiGamePrizeItem> OnPlayCommand
        {
            get
            {
                return new RelayCommand<ApiGamePrizeItem>(item =>
                {
                    // Starts the given item's puzzle directly; Busy is cleared when Go calls back.
                    Busy = true;
                    new PuzzleInfo(item.key, item.puzzle)
                    {
                        Name = item.name,
                    }.Match().Go(() => Busy = false);
                });
            }
        }

        /// <summary>
        /// 观看点击
        /// </summary>
        public RelayCommand<ApiGamePrizeItem.Ranking.Record> OnReplayCommand
        {
            get
            {
                return new RelayCommand<ApiGamePrizeItem.Ranking.Record>(record =>
                {
                    var item = ((dynamic)Data[0]).data[0] as ApiGamePrizeItem;
                    if (item == null)
                    {
                        return;
                    }

                    Busy = true;
                    // The replay launch reuses the event's key and puzzle but takes mode type,
                    // replay data and time from the chosen row.
                    new PuzzleInfo(item.key, item.puzzle)
                    {
                        Name = item.name,
                        Type = record.type,
                        Replay = record.replay,
                        Time = record.time,
                    }.Match().Go(() =>
                    {
                        Busy = false;
                    });
                });
            }
        }

        #endregion

        /// <summary>
        /// Item holds one pane: a caption, a size and a data collection created once in the
        /// constructor. The private setter keeps bound views on that one collection, which Refresh
        /// clears rather than replaces.
        /// </summary>
        public class Item<T> : NotifyBaseClass
        {
            public Item()
            {
                data = new ObservableCollection<T>();
            }

            public string title { get; set; }

            public double width { get; set; }

            public double height { get; set; }

            public ObservableCollection<T> data { get; private set; }
        }
    }
}
