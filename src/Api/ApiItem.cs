/*
 * Data shapes for the server's JSON answers, filled by Module.JsonParser and read by the startup
 * pages and the UI. ApiInit carries the device id and the wallpaper size that Welcome needs for
 * its next request. ApiHome holds the home lists. ApiItem is one wallpaper entry with flags
 * derived from its nested objects, plus a favourite toggle. To toggle a favourite, the item may
 * first fetch its own detail JSON and then pass itself to OAuth.Auth.Current.Fav. When that
 * finishes, the item raises change notifications so bindings update.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DorreTor.Api {
    /// <summary>
    /// Welcome treats a device_id of zero or less as a failed init. It passes model_id and
    /// bizhi_width/bizhi_height into the index request.
    /// </summary>
    public class ApiInit {
        public long device_id;
        public int rotate { get; set; }
        public int expires { get; set; }
        public int model_id{ get; set; }
        public int bizhi_width{ get; set; }
        public int bizhi_height{ get; set; }
    }

    public class ApiItem : System.ComponentModel.INotifyPropertyChanged {
        public int group_id { get; set; }
        public string number { get; set; }
        public string detail { get; set; }
        public string dlview { get; set; }

        public ApiImage image { get; set; }
        public ApiShare share { get; set; }
        public ApiItemUser user { get; set; }
        public ApiCounts counts { get; set; }
        public List<ApiClickto> clickto { get; set; }
        /// <summary>
        /// This is true when at least one click target is present. A null list or an empty list
        /// counts as not an ad.
        /// </summary>
        [IgnoreDataMember]
        public bool IsAd
        {
            get { return this.clickto != null && this.clickto.Count > 0; }
        }
        public string key { get; set; }
        /// <summary>
        /// This is true only when dlview is null or empty.
        /// </summary>
        [IgnoreDataMember]
        public bool vis
        {
            get { return string.IsNullOrEmpty(this.dlview); }
        }
        [IgnoreDataMember]
        public bool hasimage
        {
            get { return this.image != null; }
        }
        /// <summary>
        /// The getter needs both a stored love status and an available OAuth session. The setter
        /// doesn't store the value. It only starts fav when the requested value differs from the
        /// current one, and any message that comes back is shown as a toast.
        /// </summary>
        [IgnoreDataMember]
        public bool Fav
        {
            get
            {
                return this.user != null && this.user.love != null && this.user.love.status && DorreTor.OAuth.Auth.Current.Available;
            }
            set
            {
                if (this.Fav != value)
                {
                    this.fav(delegate(string msg)
                    {
                        if (!string.IsNullOrEmpty(msg)) Module.Toast.Show(msg);
                    });
                }
            }
        }
        /// <summary>
        /// If the user or love data is missing, the method fetches the detail JSON and copies the
        /// ids, the key and the share from it, but keeps any existing share. It then adopts the
        /// fetched user, with love.status set to false, and calls itself again. On that second call
        /// love is non-null, so the code reaches Auth.Current.Fav, which means at most one fetch
        /// happens. If the fetch doesn't parse or has no love data, a toast is shown and action is
        /// never called.
        /// </summary>
        public void fav(Action<string> action)
        {
            if (this.user == null || this.user.love == null)//获取Key
            {
                Module.Http.GetAsync(this.detail, delegate(string html)
                {
                    ApiItem item = Module.JsonParser.Parse<ApiItem>(html);
                    if (item != null)
                    {
                        this.group_id = item.group_id;
                        this.number = item.number;
                        this.key = item.key;
                        if (this.share == null) this.share = item.share;
                        if (item.user != null && item.user.love != null)
                        {
                            this.user = item.user;
                            this.user.love.status = false;
                            this.fav(action);
                            return;
                        }
                    }
                    DorreTor.Module.Toast.Show("不能收藏非爱壁纸库中的壁纸");
                });
            }
            else
            {
                OAuth.Auth.Current.Fav(this, new Action<bool, string>(delegate(bool succeed, string msg)
                {
                    if (action != null) action(msg);
                    // Both notifications go out because the favourite state and the love count can
                    // both change after the server call.
                    this.OnPropertyChanged("Fav");
                    this.OnPropertyChanged("Loved");
                }));
            }
        }
        /// <summary>
        /// This is the love count as text, or an empty string when counts is null.
        /// </summary>
        [IgnoreDataMember]
        public string Loved
        {
            get
            {
                if (this.counts != null)
                    return counts.loved.ToString();
                else
                    return string.Empty;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first, so the null check and the call use the same
        /// delegate even if a subscriber leaves in between.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler eh = this.PropertyChanged;
            if (eh != null) eh(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// 拼图数据
        /// </summary>
        public Puzzle puzzle { get; set; }
        public class Puzzle {
            public int user_id { get; set; }
            public int time { get; set; }
            public int step { get; set; }
            public int group_id { get; set; }
            public int rank { get; set; }
            public User user { get; set; }
            public int type { get; set; }
            /// <summary>
            /// This formats the best result. For example, time 42 and step 87 give "最好成绩：42秒(87步)".
            /// </summary>
            public string Recoder
            {
                get { return string.Format("最好成绩：{0}秒({1}步)", this.time, this.step); }
            }
            public class User {
                public int user_id { get; set; }
                public string name { get; set; }
                public string face { get; set; }
                public int sex { get; set; }
                public int loved_limit { get; set; }
            }
        }
    }
    public class ApiHome:ApiBase {
        public List<ApiSpecial> special;
        public List<ApiItem> data;
        public ApiLink link;
    }
}
