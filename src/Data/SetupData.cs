using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DorreTor.Api;
using DorreTor.Module;

namespace DorreTor.Data
{
    /// <summary>
    /// Data of the settings page: the wallpaper folder, the auto-change sources saved as
    /// "autochange.source" and the categories they may name, and the registry settings the tray
    /// window reads.
    /// </summary>
    public class SetupData : NotifyBaseClass
    {
        /// <summary>
        /// The sources saved by the page, or the defaults (local pictures only) before the first
        /// save.
        /// </summary>
        public ApiSources Sources { get; set; }

        public ObservableCollection<ApiCategory> Categories { get; set; }

        public SetupData()
        {
            this.Title = "设置";
            this.Categories = new ObservableCollection<ApiCategory>();
            this.Sources = Settings.Get<ApiSources>("autochange.source", new ApiSources());
            this.path = Folder.ImageFolder;
            this.isLocal = this.Sources.local.open;
            this.isFav = this.Sources.loved.open;
            this.isCategories = this.Sources.category.open;
        }

        private string path;

        /// <summary>
        /// 壁纸保存目录
        /// </summary>
        public string Path
        {
            get { return this.path; }
            set { this.Set<SetupData, string>(ref this.path, value, p => p.Path); }
        }

        private bool isLocal;

        public bool IsLocal
        {
            get { return this.isLocal; }
            set { this.Set<SetupData, bool>(ref this.isLocal, value, p => p.IsLocal); }
        }

        private bool isFav;

        public bool IsFav
        {
            get { return this.isFav; }
            set { this.Set<SetupData, bool>(ref this.isFav, value, p => p.IsFav); }
        }

        private bool isCategories;

        public bool IsCategories
        {
            get { return this.isCategories; }
            set { this.Set<SetupData, bool>(ref this.isCategories, value, p => p.IsCategories); }
        }

        /// <summary>
        /// 自动更换壁纸; Auto sees the change through its registry monitor.
        /// </summary>
        public bool AutoChanged
        {
            get { return RegistryHelper.AutoChanged; }
            set { RegistryHelper.AutoChanged = value; }
        }

        /// <summary>
        /// 更换间隔（分钟）
        /// </summary>
        public int Minute
        {
            get { return RegistryHelper.Minute; }
            set { RegistryHelper.Minute = value; }
        }

        /// <summary>
        /// Loads the categories once, each checked when its id is among the saved ones.
        /// </summary>
        public void RequestCategories()
        {
            if (this.Busy || this.Categories.Count > 0 || App.CurrentApp.Api == null)
            {
                return;
            }
            var browse = App.CurrentApp.Api.GetBrowse("category");
            if (browse == null)
            {
                return;
            }
            this.Busy = true;
            JsonParser.ParseUrl<List<ApiCategory>>(browse.api, list =>
            {
                this.Busy = false;
                if (list == null)
                {
                    return;
                }
                var ids = this.Sources.category.data ?? new int[0];
                foreach (var o in list)
                {
                    o.selected = ids.Contains(o.tid);
                    this.Categories.Add(o);
                }
            });
        }

        /// <summary>
        /// Copies the pictures of the old folder (with its imported ones) into the folder now in
        /// Path; pictures already there are kept.
        /// </summary>
        public void Move(string oldFolder)
        {
            string target = this.Path;
            this.Busy = true;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                foreach (var file in Directory.GetFiles(oldFolder, "*.jpg", SearchOption.AllDirectories))
                {
                    var dest = System.IO.Path.Combine(target, file.Substring(oldFolder.TrimEnd('\\').Length + 1));
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(dest));
                    if (!File.Exists(dest))
                    {
                        File.Copy(file, dest);
                    }
                }
            };
            worker.RunWorkerCompleted += (s, e) =>
            {
                this.Busy = false;
                Toast.Show(e.Error == null ? "复制完毕。" : "复制失败：" + e.Error.Message);
            };
            worker.RunWorkerAsync();
        }
    }
}
