/*
 * Builds the popular page as two ranking groups, taken from the API's download and love ranking
 * browse entries. Each group previews the first items of its list and ends with a more entry.
 * Groups are added to Data at once, and each one is filled later by its own parse callback. A
 * click on a header or on a more entry opens a Search page for the group's api. A click on an
 * image fetches that group's list again and opens Detail at the matching item.
 */
using GalaSoft.MvvmLight.Command;
using DorreTor.Api;
using DorreTor.Module;
using System.Collections.ObjectModel;
using System.Linq;


namespace DorreTor.Data
{
    public class PopularViewModel : NotifyBaseClass
    {
        /// <summary>
        /// 最热
        /// </summary>
        public class RankingGroups : ObservableCollection<RankingGroup>
        {

        }
        /// <summary>
        /// 最热
        /// </summary>
        public class RankingGroup : ObservableCollection<object>
        {
            /// <summary>
            /// 类型名称
            /// </summary>
            public string name { get; set; }
            public string id { get; set; }
            /// <summary>
            /// API
            /// </summary>
            public string api { get; set; }
        }

        /// <summary>
        /// 发现数据集合
        /// </summary>
        public RankingGroups Data { get; set; }

        public PopularViewModel()
        {
            Data = new RankingGroups();
            Request();
        }

        /// <summary>
        /// A null browse entry adds nothing. The group goes into Data before its list arrives, so
        /// groups keep the order of the calls, not the order of the responses.
        /// </summary>
        void Request(ApiRoot.ApiBrowse browse)
        {
            if (browse != null)
            {
                var group = new RankingGroup()
                {
                    id = browse.id,
                    api = browse.api,
                    name = browse.name,
                };
                Data.Add(group);

                JsonParser.ParseUrl<ApiList>(browse.api, (list) =>
                {
                    if (list != null && list.data != null)
                    {
                        // At most 11 items are kept: with 20 in the list, the group ends up with
                        // 11 items plus the more entry, 12 in all. Nothing is added if the list
                        // failed to parse.
                        list.data.Take(11).Each(i =>
                        {
                            group.Add(i);
                        });

                        group.Add(new MoreItem<string, RankingGroup>("查看更多", group));
                    }
                });
            }
        }


        void Request()
        {
            Request(App.CurrentApp.Api.GetBrowse("download_ranking"));
            Request(App.CurrentApp.Api.GetBrowse("love_ranking"));
        }

        /// <summary>
        /// 点击标题
        /// </summary>
        public RelayCommand<RankingGroup> HeaderClickCommand
        {
            get
            {
                return new RelayCommand<RankingGroup>(i =>
                {
                    App.NavigationWindow.Navigate(new Search(i.api, i.name));
                });
            }
        }

        /// <summary>
        /// 点击图片
        /// </summary>
        public RelayCommand<object> ImageClickCommand
        {
            get
            {
                return new RelayCommand<object>((dynamic i) =>
                {
                    // An item is matched to its group by containment, so that the group's api can
                    // be fetched again. Any other entry, such as the more entry, is read
                    // dynamically through its parent's api and name.
                    if (i is ApiItem)
                    {
                        var group = Data.FirstOrDefault(o =>
                        {
                            return o.Contains(i);
                        });

                        if (group != null)
                            GoPreview(group.api, i as ApiItem);
                    }
                    else
                    {
                        var p = i.parent;
                        App.NavigationWindow.Navigate(new Search(p.api, p.name));
                    }
                });
            }
        }


        void GoPreview(string url, ApiItem item)
        {
            // Busy drops clicks while a preview fetch is pending. The callback clears it first, so
            // a failed fetch still releases it.
            if (Busy) return;
            Busy = true;

            JsonParser.ParseUrl<ApiList>(url, (list) =>
            {
                Busy = false;

                if (list != null && list.data != null)
                {
                    var found = list.data.FirstOrDefault(o =>
                    {
                        // found is null when the key is not in the new list. Detail still receives
                        // the whole list.
                        return o.key.Equals(item.key);
                    });

                    App.NavigationWindow.Navigate(new Detail(list.data, found));
                }
            });
        }
    }
}
