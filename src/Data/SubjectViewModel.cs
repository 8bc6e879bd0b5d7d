/*
 * Builds a subject list view whose first entry is the subject description, with a background image
 * and an ad list taken from the first page loaded. Fill does this setup only while Data is empty,
 * then hands the page to the base class. The static RequestAd turns clickto entries into AdData
 * and is public so other views can use it.
 */
using DorreTor.Api;
using GalaSoft.MvvmLight.Threading;
using GalaSoft.MvvmLight.Messaging;

namespace DorreTor.Data
{
    public class SubjectViewModel :ListViewModel
    {  

        public SubjectViewModel(string url, string name = null) : base(url, name)
        {
            this.Ad = new System.Collections.Generic.List<AdData>();
        }

        protected override void Fill(ApiList list)
        {
            // Runs only on the first page, so later pages do not add the description again or
            // reset the ads.
            if (this.Data.Count == 0)
            {
                this.BackgroundImage = list.data[0].image.big;
                //第一项为专题说明
                this.Data.Add(list.description);
                //请求广告数据
                this.RequestAd(list);
                if (this.Ad.Count > 0) {
                    //显示广告按钮
                    Messenger.Default.Send("show", "adv");
                }
            }
            // Runs after the description, so the base class appends the page's items behind it.
            base.Fill(list);
        }

        /// <summary>
        /// 广告数据列表
        /// </summary>
        public System.Collections.Generic.IList<AdData> Ad { get; set; }

        private bool RequestAd(ApiList item) {
            return RequestAd(this.Ad, item.clickto);
        }

        /// <summary>
        /// clickto 转为广告数据（专题、壁纸详情、壁纸信息共用）
        /// </summary>
        public static bool RequestAd(System.Collections.Generic.IList<AdData> Ad, System.Collections.Generic.List<ApiClickto> clickto) {
            // Clearing first makes a repeated call replace the list instead of adding to it.
            Ad.Clear();
            if (clickto != null)
            {
                // Each entry adds up to two app ads, then one ad per url, in that order.
                foreach (var it in clickto)
                {
                    if (it.apps != null)
                    {
                        //在应用商店打开
                        if (!string.IsNullOrEmpty(it.apps.windows_store))
                        {
                            // For example, a windows_store value of "X" gives the link
                            // "ms-windows-store:PDP?PFN=X".
                            Ad.Add(new AdData() { Name = string.Format("在应用商店中查看{0}", it.apps.name), Analyze = it.analyze, Key = "windows_store", Link = string.Format("ms-windows-store:PDP?PFN={0}", it.apps.windows_store) });
                        }
                        //在浏览器打开应用地址
                        if (!string.IsNullOrEmpty(it.apps.windows_app))
                        {
                            Ad.Add(new AdData() { Name = string.Format("在浏览器中查看{0}", it.apps.name), Analyze = it.analyze, Key = "windows_app", Link = it.apps.windows_app });
                        }
                    }
                    if (it.urls != null) {
                        foreach (var url in it.urls)
                        {
                            Ad.Add(new AdData() { Name = url.name, Analyze = it.analyze, Key = url.key, Link = url.link });
                        }
                    }
                }
            }
            // True when at least one ad was made.
            return Ad.Count>0;
        }

    }
}
