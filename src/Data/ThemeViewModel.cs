/*
 * Backs a theme browser: it loads the category list from App.CurrentApp.Api, fetches the chosen
 * category's themes into ThemeData, and downloads a theme file with progress shown. Setting
 * CategoryIndex starts the fetch, so the constructor's RequestTheme() starts the first load by
 * selecting index 0. Category fetches are serialized through Busy and themeUrl, and downloads
 * through Downloading, so at most one of each runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using DorreTor.Api;
using DorreTor.Module;
namespace DorreTor.Data
{
    public class ThemeViewModel : NotifyBaseClass
    {
        public IList<Theme> ThemeCategorys { get; set; }
        public IList<Theme> ThemeData { get; set; }

        private int progress = 0;
        public int Progress
        {
            set
            {
                this.Set<ThemeViewModel, int>(ref this.progress, value, (p) => p.Progress);
            }
            get
            {
                return progress;
            }
        }

        private bool downloading = false;
        public bool Downloading
        {
            set
            {
                this.Set<ThemeViewModel, bool>(ref this.downloading, value, (p) => p.Downloading);
            }
            get
            {
                return downloading;
            }
        }
        private string downloadTitle;
        public string DownloadTitle
        {
            get { return downloadTitle; }
            set
            {
                this.Set<ThemeViewModel, string>(ref this.downloadTitle, value, (p) => p.DownloadTitle);
            }
        }

        /// <summary>
        /// Starts at -1 so that the first assignment of 0 counts as a change and loads the first
        /// category.
        /// </summary>
        private int _CategoryIndex = -1;
        public int CategoryIndex
        {
            get { return this._CategoryIndex; }
            set
            {
                // The fetch runs only when Set returns true; value indexes ThemeCategorys
                // directly, so it must lie within 0..Count-1.
                if (this.Set<ThemeViewModel, int>(ref this._CategoryIndex, value, (x) => x.CategoryIndex))
                {
                    RequestTheme(ThemeCategorys[value].api);
                }
            }
        }
        public ThemeViewModel()
        {
            ThemeCategorys = new ObservableCollection<Theme>();
            ThemeData = new ObservableCollection<Theme>();
            RequestTheme();
        }
        public void RequestTheme()
        {
            // Categories are filled once, and only when the API data is present; later calls do
            // nothing while the list is non-empty.
            if (App.CurrentApp.Api != null && ThemeCategorys.Count == 0)
            {
                foreach (var Item in App.CurrentApp.Api.theme)
                {
                    ThemeCategorys.Add(Item);
                }
                if (ThemeCategorys.Count > 0) CategoryIndex = 0;
            }
        }
        /// <summary>
        /// The category last asked for; one asked for while another loads is loaded after it.
        /// </summary>
        private string themeUrl;
        public void RequestTheme(string url)
        {
            if (string.IsNullOrEmpty(url)) return;
            themeUrl = url;
            // The latest url is recorded before the Busy check, so a request made during a load is
            // remembered and replayed by the callback rather than lost.
            if (Busy) return;
            Busy = true;
            Http.GetAsync(url, (json) =>
            {
                var data = JsonParser.Parse<ApiTheme>(json);
                // A reply is applied only if no newer url was requested meanwhile and it holds at
                // least one theme; an empty or unparsable reply leaves the previous ThemeData in
                // place.
                if (url == themeUrl && data != null && data.data != null && data.data.Count > 0)
                {
                    ThemeData.Clear();
                    foreach (var Item in data.data)
                    {
                        ThemeData.Add(Item);
                    }
                }
                Busy = false;
                // Example: A is loading when B is requested; A's reply is discarded, Busy clears,
                // and B is fetched now.
                if (url != themeUrl) RequestTheme(themeUrl);
            });
        }
        public void DownloadTheme(string url, string target = null)
        {
            if (string.IsNullOrEmpty(url)) return;
            Download(url, "正在下载主题，请稍候...", (s, e) =>
                {
                    if (string.IsNullOrEmpty(target))
                    {
                        if (MessageBox.Show("下载完成，要应用这个主题吗？", "下载完成", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            var file = (string)e.Result;
                            // The downloaded file gets a .themepack suffix, replacing any earlier
                            // file of that name, so that Process.Start opens it through its file
                            // association.
                            var file_target = file + ".themepack";
                            if (File.Exists(file_target)) File.Delete(file_target);
                            File.Move(file, file + ".themepack");
                            Process.Start(file_target);
                        }
                    }
                    else
                    {
                        File.Copy((string)e.Result, target, true);
                        // Quotes are stripped from the path so they cannot break the quoted
                        // /select argument, which makes Explorer highlight the copied file.
                        Process.Start("explorer", "/select,\"" + target.Replace("\"", string.Empty) + "\"");
                    }
                });
        }

        /// <summary>
        /// Downloads url with its progress shown (one download at a time); done runs when the
        /// file is in, with its path in e.Result.
        /// </summary>
        protected void Download(string url, string title, RunWorkerCompletedEventHandler done)
        {
            // A second download started while one is running is ignored, not queued.
            if (Downloading) return;
            DownloadTitle = title;
            Downloading = true;
            worker = App.CurrentApp.DownloadExe(url,
            (s, e) =>
            {
                Progress = e.ProgressPercentage;
            }, (s, e) =>
            {
                // Downloading clears on every completion, but done runs only on success: no error,
                // not cancelled, and a result path present.
                Downloading = false;
                if (e.Error == null && !e.Cancelled && e.Result != null)
                {
                    done(s, e);
                }
            });
        }
        /// <summary>
        /// Holds the BackgroundWorker returned by DownloadExe for the current download.
        /// </summary>
        protected System.ComponentModel.BackgroundWorker worker;
    }
}
