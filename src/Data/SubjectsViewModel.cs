using GalaSoft.MvvmLight.Command;
using DorreTor.Api;
using DorreTor.Module;
using System.Collections.ObjectModel;

namespace DorreTor.Data
{
    /// <summary>
    /// Pages through special collections. Each page appends to Data and supplies the URL of the
    /// next page.
    /// </summary>
    public class SubjectsViewModel : NotifyBaseClass
    {
        public ObservableCollection<object> Data { get; set; }

        public SubjectsViewModel()
        {
            Data = new ObservableCollection<object>();
            var browse = App.CurrentApp.Api.GetBrowse("special");
            Title = browse.name;
            // _nextUrl starts at the first page and later holds the next page URL. A null value
            // after the last page makes Load a no-op.
            _nextUrl = browse.api;
            Load(_nextUrl);
        }

        /// <summary>
        /// 下一个页面的 Url
        /// </summary>
        string _nextUrl = null;

        /// <summary>
        /// 执行加载
        /// </summary>
        /// <param name="url"></param>
        void Load(string url)
        {
            // Load-more requests made while a page is loading are dropped.
            if (Busy || string.IsNullOrWhiteSpace(url)) return;
            Busy = true;
            Http.GetAsync(url, (json) =>
            {
                var root = JsonParser.Parse<ApiSpecials>(json);
                if (root != null)
                {
                    foreach (ApiSpecial item in root.data)
                    {
                        Data.Add(item);
                    }

                    // A response without link ends paging.
                    _nextUrl = root.link != null ? root.link.next : null;
                }

                // If parsing failed, _nextUrl is unchanged, so the next load-more retries the same
                // page.
                Busy = false;
            });
        }

        /// <summary>
        /// 点击一个项目
        /// </summary>
        public RelayCommand<ApiSpecial> ItemClickCommand
        {
            get
            {
                return new RelayCommand<ApiSpecial>((i) =>
                {
                    App.NavigationWindow.Navigate(new SubjectPage(i.detail, i.name));
                });
            }
        }

        /// <summary>
        /// 加载更多的数据
        /// </summary>
        public RelayCommand LoadingMoreCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Load(_nextUrl);
                });
            }
        }
    }
}
