using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DorreTor.Api;
using DorreTor.Module;
using ScrollViewerMonitor;

namespace DorreTor.Data
{
    /// <summary>
    /// The pictures behind a list address (a tag, a category, a search): pages on through
    /// link.next when the list is scrolled to its end; the first page's clickto gives the ads.
    /// </summary>
    public class SearchData : NotifyBaseClass
    {
        public ObservableCollection<ApiItem> Data { get; private set; }

        public IList<AdData> Ad { get; private set; }

        public DelegateCommand ScrollCommand { get; private set; }

        /// <summary>
        /// The next page; null after the last one.
        /// </summary>
        private string next;

        private bool destroyed;

        public SearchData()
        {
            this.Data = new ObservableCollection<ApiItem>();
            this.Ad = new List<AdData>();
            this.ScrollCommand = new DelegateCommand(obj => { this.request(this.next, null); });
        }

        /// <summary>
        /// Loads one page and appends it; done runs once it is in.
        /// </summary>
        public void request(string url, Action done)
        {
            if (Busy || destroyed || string.IsNullOrWhiteSpace(url)) return;
            Busy = true;
            JsonParser.ParseUrl<ApiList>(url, list =>
            {
                Busy = false;
                // A failed page keeps next, so the next scroll tries it again.
                if (list == null || destroyed) return;
                if (this.Data.Count == 0)
                {
                    this.Fill(list);
                }
                if (list.data != null)
                {
                    foreach (var item in list.data)
                    {
                        this.Data.Add(item);
                    }
                }
                this.next = list.link != null ? list.link.next : null;
                if (done != null)
                {
                    done();
                }
            });
        }

        /// <summary>
        /// The first page names the list (when the caller gave no title) and brings its ads.
        /// </summary>
        protected virtual void Fill(ApiList list)
        {
            if (string.IsNullOrEmpty(this.Title))
            {
                this.Title = list.name;
            }
            SubjectViewModel.RequestAd(this.Ad, list.clickto);
        }

        /// <summary>
        /// The page is gone: answers still on the way are dropped.
        /// </summary>
        public void Destroy()
        {
            this.destroyed = true;
            this.Data.Clear();
            this.Ad.Clear();
        }
    }
}
