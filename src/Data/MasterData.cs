using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using DorreTor.Api;
using DorreTor.Module;
using ScrollViewerMonitor;

namespace DorreTor.Data
{
    /// <summary>
    /// The main page's data, one list for each tab. The themes (and the download with its
    /// progress) are ThemeViewModel's, the local files LocalViewModel's and the topics
    /// SubjectsViewModel's; the picture tabs load ApiList pages here.
    /// </summary>
    public class MasterData : ThemeViewModel
    {
        public ObservableCollection<ApiItem> StartData { get; private set; }
        public ObservableCollection<ApiItem> TopsData { get; private set; }
        public ObservableCollection<ApiItem> FavsData { get; private set; }
        public ObservableCollection<ApiItem> LuckyData { get; private set; }
        public ObservableCollection<ApiCategory> CategoryData { get; private set; }
        public ObservableCollection<ApiTag> EveryData { get; private set; }
        public ObservableCollection<ApiTag> TagData { get; private set; }

        /// <summary>
        /// The next page of the home list; null or empty after the last one.
        /// </summary>
        public string homeUrl { get; set; }

        public DelegateCommand StartMoreCommand { get; private set; }
        public DelegateCommand TagMoreCommand { get; private set; }

        public bool IsLogin { get; set; }

        public MasterData()
        {
            this.StartData = new ObservableCollection<ApiItem>();
            this.TopsData = new ObservableCollection<ApiItem>();
            this.FavsData = new ObservableCollection<ApiItem>();
            this.LuckyData = new ObservableCollection<ApiItem>();
            this.CategoryData = new ObservableCollection<ApiCategory>();
            this.EveryData = new ObservableCollection<ApiTag>();
            this.TagData = new ObservableCollection<ApiTag>();
            this.StartMoreCommand = new DelegateCommand(obj => { this.RequestStart(); });
            this.TagMoreCommand = new DelegateCommand(obj =>
            {
                if (!this.tagBusy && this.tagUrl != null)
                {
                    this.RequestTag(this.tagUrl, false);
                }
            });
        }

        /// <summary>
        /// Loads one ApiList page into data; done gets the list, null when the request failed.
        /// </summary>
        private static void RequestList(string url, IList<ApiItem> data, Action<ApiList> done = null)
        {
            JsonParser.ParseUrl<ApiList>(url, list =>
            {
                if (list != null && list.data != null)
                {
                    foreach (var item in list.data)
                    {
                        data.Add(item);
                    }
                }
                if (done != null)
                {
                    done(list);
                }
            });
        }

        private bool startBusy;

        /// <summary>
        /// The next page of the home list, when the list is scrolled to its end.
        /// </summary>
        private void RequestStart()
        {
            if (this.startBusy || string.IsNullOrEmpty(this.homeUrl)) return;
            this.startBusy = true;
            RequestList(this.homeUrl, this.StartData, list =>
            {
                this.startBusy = false;
                // A failed page keeps homeUrl, so the next scroll tries it again.
                if (list != null)
                {
                    this.homeUrl = list.link != null ? list.link.next : null;
                }
            });
        }

        public void RequestTops(string url)
        {
            RequestList(url, this.TopsData);
        }

        public void RequestFavs(string url)
        {
            RequestList(url, this.FavsData);
        }

        public void RequestLucky(string url)
        {
            RequestList(url, this.LuckyData);
        }

        /// <summary>
        /// The day's topics come with the home answer; each opens the pictures behind it.
        /// </summary>
        public void RequestEvery()
        {
            var home = App.CurrentApp.ApiHome;
            if (home == null || home.special == null) return;
            foreach (var special in home.special)
            {
                this.EveryData.Add(new ApiTag() { name = special.name, url = special.detail });
            }
        }

        /// <summary>
        /// The cloud gives more tags each time it is asked, so scrolling to the end asks again; a
        /// keyword search answers once.
        /// </summary>
        private string tagUrl;
        private bool tagBusy;

        public void RequestTag(string url, bool isSearch)
        {
            this.tagUrl = isSearch ? null : url;
            this.tagBusy = true;
            JsonParser.ParseUrl<List<ApiTag>>(url, list =>
            {
                this.tagBusy = false;
                if (list == null) return;
                foreach (var tag in list)
                {
                    this.TagData.Add(tag);
                }
            });
        }

        /// <summary>
        /// The topics, paged on by SubjectsViewModel; made when the tab is first shown.
        /// </summary>
        public SubjectsViewModel Special { get; private set; }

        public ObservableCollection<object> SpecialData
        {
            get { return this.Special != null ? this.Special.Data : this.noSpecial; }
        }

        private readonly ObservableCollection<object> noSpecial = new ObservableCollection<object>();

        /// <summary>
        /// url is the browse "special" address, which SubjectsViewModel reads itself.
        /// </summary>
        public void RequestSpecial(string url)
        {
            this.Special = new SubjectsViewModel();
            this.Notify(p => p.Special);
            this.Notify(p => p.SpecialData);
        }

        /// <summary>
        /// The local files: LocalViewModel scans the folders once, so each call starts a new scan
        /// and shows what is on disk now.
        /// </summary>
        private LocalViewModel local;

        public ObservableCollection<ApiItem> LocalData
        {
            get { return this.local != null ? this.local.Data : this.noLocal; }
        }

        private readonly ObservableCollection<ApiItem> noLocal = new ObservableCollection<ApiItem>();

        public void RequestLocal()
        {
            this.local = new LocalViewModel();
            this.Notify(p => p.LocalData);
        }

        /// <summary>
        /// Stops the theme or setup download under way.
        /// </summary>
        public void CancelDownload()
        {
            if (this.worker != null && this.worker.IsBusy)
            {
                this.worker.CancelAsync();
            }
        }

        /// <summary>
        /// Downloads the new version's setup and runs it; the program leaves so the setup can
        /// replace its files.
        /// </summary>
        public void Updata(string downloadUrl)
        {
            Download(downloadUrl, "正在下载新版本，请稍候...", (s, e) =>
            {
                Process.Start((string)e.Result);
                App.exit = true;
                App.CurrentApp.Shutdown();
            });
        }

        /// <summary>
        /// True until the user has answered where the wallpapers are kept.
        /// </summary>
        public bool IsSelectFolder
        {
            get { return RegistryHelper.Get("ImageFolder", null) == null; }
        }

        public string SaveFolder
        {
            get { return Folder.ImageFolder; }
        }

        /// <summary>
        /// The answer to where the wallpapers are kept: select picks another folder, otherwise the
        /// folder shown is kept. Either way it is stored and the question is not asked again.
        /// </summary>
        public void SelectSaveFolder(bool select)
        {
            var folder = Folder.ImageFolder;
            if (select)
            {
                var dialog = new System.Windows.Forms.FolderBrowserDialog();
                dialog.SelectedPath = folder;
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                folder = dialog.SelectedPath;
            }
            Folder.ImageFolder = folder;
            this.Notify(p => p.SaveFolder);
            this.Notify(p => p.IsSelectFolder);
        }
    }
}
