/*
 * Runs a keyword search and holds the results as groups typed image or tag, plus a Message for
 * empty or failed searches. Search stores the query, clears Data and calls RequestTags.
 * RequestTags guards with Busy, fills in the URL template through RequestKeyword, and lets Request
 * append groups from the parsed response. Query holds the latest query, so a search that arrives
 * while one is busy is run once the current one finishes. In the designer, fixed sample groups are
 * shown instead.
 */
using GalaSoft.MvvmLight.Command;
using DorreTor.Api;
using DorreTor.Module;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;


namespace DorreTor.Data
{
    public class SearchViewModel : NotifyBaseClass
    {
        /// <summary>
        /// The latest query asked for. It is compared in the RequestTags callback and used to build
        /// the preview and more URLs.
        /// </summary>
        private string Query;

        public class ResultGroup : ObservableCollection<object>
        {
            public ResultGroup()
            {
            }

            public ResultGroup(IEnumerable<object> collection)
                : base(collection)
            { }

            /// <summary>
            /// Either image or tag, set by Request and by the design-time samples.
            /// </summary>
            public string type { get; set; }
        }


        public class ResultGroups : ObservableCollection<SearchViewModel.ResultGroup>
        {
        }

        public ResultGroups Data { get; set; }

        private string _Message = string.Empty;

        public SearchViewModel()
        {
            Data = new ResultGroups();
            // Design-time sample: one image group with 5 items and one tag group with 10 tags. No
            // request is made.
            if (IsInDesignMode)
            {
                Data.Add(new ResultGroup()
                {
                    type = "image",
                });
                for (int i = 0; i < 5; i++)
                {
                    Data.Last().Add(new ApiItem()
                    {
                        image = new ApiImage()
                        {
                            small = "http://s.cdn.example/c/11850650,240,135.webp",
                        },
                    });
                }


                Data.Add(new ResultGroup()
                {
                    type = "tag",
                });

                for (int i = 0; i < 10; i++)
                {
                    Data.Last().Add(new ApiTag()
                    {
                        name = "Tast",
                    });
                }
            }
        }

        public void Search(string query)
        {
            Query = query;
            Title = query;
            // Old results are removed at once. New groups are appended later by Request's
            // callback.
            Data.Clear();
            RequestTags(query);
        }

        public string Message
        {
            get
            {
                return _Message;
            }
            set
            {
                this.Set(ref _Message, value, p => p.Message);


            }
        }


        /// <summary>
        /// 请求标签数据。
        /// </summary>
        public void RequestTags(string keyword)
        {
            if (Busy) return;
            // The message is cleared before each request, so an old not-found or failure text does
            // not stay over new results.
            Message = string.Empty;
            Busy = true;
            try
            {
                RequestKeyword(keyword, b =>
                {
                    Busy = false;
                    // A search started meanwhile was turned away by Busy, so its query is asked now
                    // in place of these results.
                    if (keyword != Query)
                    {
                        Data.Clear();
                        RequestTags(Query);
                        return;
                    }
                    if (b)
                    {
                        // A success with no entries in any group, for example a response with
                        // neither data nor tags, shows the not-found message for this keyword.
                        if (Data.Sum(o => o.Count) == 0)
                        {
                            Message = string.Format("没有找到关键字『{0}』的查询结果。", keyword);
                        }
                    }
                    else
                    {
                        Message = "搜索失败，本功能需要网络的支持，请确保你的网络畅通或稍后重试。";
                    }
                });
            }
            catch
            { }
        }

        /// <summary>
        /// 请求数据。
        /// </summary>
        public void RequestKeyword(string keyword, Action<bool> action = null)
        {
            // If the API config or its image2 template is missing, no request is made and the
            // callback gets false.
            string url = string.Empty;
            if (App.CurrentApp.Api != null)
            {
                url = App.CurrentApp.Api.tag.image2;
            }

            if (!string.IsNullOrWhiteSpace(url))
            {
                // {kw} in the template is replaced with the escaped keyword, so spaces and
                // non-ASCII text are sent as UTF-8 percent escapes.
                var target = url.Replace("{kw}", Uri.EscapeDataString(keyword));

                Request(keyword, target, action);
            }
            else if (action != null)
            {
                action(false);
            }

        }



        /// <summary>
        /// Appends groups from one parsed response: an image group first, then a tag group, each
        /// only when that part is present. The callback gets true whenever the response parsed,
        /// even if it held nothing.
        /// </summary>
        public void Request(string keyword, string url, Action<bool> action = null)
        {
            JsonParser.ParseUrl<ApiList>(url, list =>
            {
                if (list != null)
                {
                    if (list.data != null)
                    {
                        // Only 5 images are kept. With 8 in the response, the group holds 5 items
                        // and a trailing text entry, 6 in all. That string is what
                        // ImageClickCommand treats as the more entry.
                        int max = 5;
                        var item = new ResultGroup(list.data.Take(max))
                        {
                            type = "image",
                        };
                        if (list.data.Count > max)
                        {
                            item.Add(string.Format("查看更多{0}壁纸", list.word));
                        }
                        Data.Add(item);
                    }


                    if (list.tags != null)
                    {
                        Data.Add(new ResultGroup(list.tags)
                        {
                            type = "tag",
                        });
                    }

                }


                if (action != null)
                {
                    action(list != null);
                }
            });
        }


        private void GoPreview(ApiItem item)
        {
            // Searches use the same Busy flag, so a preview click is ignored while a search is
            // running, and a search is turned away while a preview is loading.
            if (Busy) return;
            Busy = true;

            // Previews use the tag.image template, not the image2 template used for the search, so
            // the detail list is fetched separately. found is null if the item is not in it.
            var url = App.CurrentApp.Api.tag.image.Replace("{kw}", Uri.EscapeDataString(Query));
            JsonParser.ParseUrl<ApiList>(url, list =>
            {
                Busy = false;

                if (list != null && list.data != null)
                {
                    var found = list.data.FirstOrDefault(o =>
                    {
                        return o.key.Equals(item.key);
                    });

                    App.NavigationWindow.Navigate(new Detail(list.data, found));
                }
            });
        }

        /// <summary>
        /// 点击图片
        /// </summary>
        public RelayCommand<object> ImageClickCommand
        {
            get
            {
                return new RelayCommand<object>((i) =>
                {
                    // A string can only be the more entry added by Request. It opens a Search page
                    // for the full tag.image list of the current Query, titled with that query.
                    if (i is string)
                    {
                        App.NavigationWindow.Navigate(new Search(App.CurrentApp.Api.tag.image.Replace("{kw}", Uri.EscapeDataString(Query)), Query));
                    }
                    else
                    {
                        GoPreview(i as ApiItem);
                    }
                });
            }
        }

        /// <summary>
        /// 点击关键字
        /// </summary>
        public RelayCommand<object> TagClickCommand
        {
            get
            {
                return new RelayCommand<object>((dynamic i) =>
                {
                    // Tags are read dynamically, so any item with url and name members works here.
                    App.NavigationWindow.Navigate(new Search(i.url, i.name));
                });
            }
        }
    }
}
