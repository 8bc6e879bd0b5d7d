/*
 * Collects what is shown about one picture: its number, the ads from its clickto and the tags from
 * its detail address. The tags and a missing number arrive later, from the asynchronous detail
 * answer.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using DorreTor.Api;
using DorreTor.Module;

namespace DorreTor.Data
{
    /// <summary>
    /// 壁纸信息：编号、标签、广告
    /// </summary>
    public class InfoData : NotifyBaseClass
    {
        public InfoData(ApiItem item)
        {
            this.No = item.number;
            this.Tags = new ObservableCollection<ApiTag>();
            this.Ad = new List<AdData>();
            // The result is not used here; the list is filled in place.
            SubjectViewModel.RequestAd(this.Ad, item.clickto);

            // 标签在详情数据中
            Http.GetAsync(item.detail, (html) =>
            {
                ApiDetail d = JsonParser.Parse<ApiDetail>(html);
                if (d != null)
                {
                    // The detail number only fills in when the item had none.
                    if (string.IsNullOrEmpty(this.No))
                    {
                        this.No = d.number;
                    }
                    if (d.tags != null)
                    {
                        foreach (ApiTag tag in d.tags)
                        {
                            this.Tags.Add(tag);
                        }
                    }
                }
            });
        }

        private string no;

        /// <summary>
        /// 壁纸编号
        /// </summary>
        public string No
        {
            get { return this.no; }
            // Set stores the value and raises PropertyChanged for "No" only when it differs.
            set { this.Set<InfoData, string>(ref this.no, value, p => p.No); }
        }

        public ObservableCollection<ApiTag> Tags { get; private set; }

        public IList<AdData> Ad { get; private set; }
    }
}
