/*
 * Backs a tabbed settings page whose bindings and handlers all read and write one SetupData view
 * model. GetSettings gathers the wallpaper source choices (local, favourites, categories) into an
 * ApiSources object. Checkbox changes and unloading the page save it, but only while at least one
 * source is active. OnBack keeps the user on the page while none is. The same object can be
 * uploaded to, or downloaded from, the user's account when signed in. Other buttons create
 * shortcuts, set the theme, restore the wallpaper, change the image folder or empty the temp
 * folder.
 */
namespace DorreTor {
    using Microsoft.Win32;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Markup;
    using System.Windows.Navigation;
    using System.Windows.Shell;
    using System.Windows.Threading;
    using DorreTor.Api;

    public partial class Setup : Module.CustomPage
    {
        /// <summary>
        /// Set as the DataContext, so XAML bindings and the code below share this one instance and
        /// its state.
        /// </summary>
        private Data.SetupData Data { get; set; }

        public Setup() 
        {
            this.InitializeComponent();
            this.Data = (new Data.SetupData());
            base.DataContext = this.Data;
            // Unloaded is wired here, so the source settings are saved however the page is left.
            base.Unloaded += new RoutedEventHandler(this.CustomPage_Unloaded);
        } 


        public Setup(Tab tab) : this()
        { 
            this.GoTab(tab); 
        } 


        /// <summary>
        /// Maps the enum to a tag string and selects the first TabItem whose Tag matches. Common,
        /// and any other value, falls back to "common". If no tab matches, the selection stays as
        /// it is. For example, Tab.Auto gives "auto", and if the third item carries that tag,
        /// SelectedIndex becomes 2.
        /// </summary>
        public void GoTab(Tab tab)
        {
            string name = "common";
            if (tab == Tab.Theme)
            {
                name = "theme";
            }
            else if (tab == Tab.Auto)
            {
                name = "auto";
            }
            for (int i = 0; i < this.tabControl1.Items.Count; i++)
            {
                TabItem ti = this.tabControl1.Items[i] as TabItem;
                // string.Equals(object) matches only a Tag that is a string with the same text, so
                // a non-string Tag never matches.
                if (((ti != null) && (ti.Tag != null)) && name.Equals(ti.Tag))
                {
                    this.tabControl1.SelectedIndex = i;
                    return;
                }
            }
        }
 

        private void btnShort_Click(object sender, RoutedEventArgs e) 
        {
            // The handler below passes false for the same call; either way, the callback reports
            // success or failure in a message box.
            Module.Common.CreateShortCut(true, delegate(bool succeeded) {
                MessageBox.Show(succeeded ? "创建完毕。" : "创建失败，一些安全软件会阻止创建快捷方式，请关闭安全软件后重试。");
            });
        }

        private void btnLink_Click(object sender, RoutedEventArgs e) 
        {
            Module.Common.CreateShortCut(false, delegate(bool succeeded) {
                MessageBox.Show(succeeded ? "创建完毕。" : "创建失败，一些安全软件会阻止创建快捷方式，请关闭安全软件后重试。");
            });
        }

        private void btnRestore_Click(object sender, RoutedEventArgs e) 
        {
            Module.Wallpaper.disableCustomBackground();
            MessageBox.Show("还原完毕。");
        }

        private void btnTheme_Click(object sender, RoutedEventArgs e) 
        {
            Module.Common.SetTheme();
        }

        /// <summary>
        /// Index 3 is the fourth tab. Categories are requested only when it is shown, so moving
        /// tabs in the XAML changes what triggers the request. The categories ListBox's own
        /// SelectionChanged bubbles up to here and is left out.
        /// </summary>
        private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e) 
        {
            if ((e.OriginalSource == this.tabControl1) && (this.tabControl1.SelectedIndex == 3))
            {
                this.Data.RequestCategories();
            }
        }

        private void btnPath_Click(object sender, RoutedEventArgs e)
        {
            // Hands the stored folder path to the shell, which opens it.
            Process.Start(this.Data.Path);
        }

        private void btnPathChange_Click(object sender, RoutedEventArgs e)
        {
            // The old folder is kept here because ImageFolder is overwritten before Move copies
            // from it.
            string path = Module.Folder.ImageFolder;
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.SelectedPath = path;
            // The case-insensitive compare treats the same folder typed in another case as
            // unchanged, so nothing is stored and no copy is offered.
            if ((fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK) && (string.Compare(fbd.SelectedPath, path, true) != 0))
            {
                Module.Folder.ImageFolder = fbd.SelectedPath;
                // Read back from Module.Folder, so the page shows whatever value the setter
                // actually stored.
                this.Data.Path = Module.Folder.ImageFolder;
                if (MessageBox.Show("要复制已有壁纸到新目录吗?", "图悦", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    this.Data.Move(path);
                }
            }
        }

        /// <summary>
        /// Builds the settings from the current flags. The category list comes from the selected
        /// loaded categories; for example, tids 1, 2 and 3 with 1 and 3 ticked give [1, 3]. While
        /// no categories are loaded (they are requested only when their tab opens), the previously
        /// stored list is kept instead. Any exception is swallowed, and the object is returned as
        /// filled so far.
        /// </summary>
        private ApiSources GetSettings() 
        {
            ApiSources source = new ApiSources();
            try
            {
                source.local.open = this.Data.IsLocal;
                source.loved.open = this.Data.IsFav;
                source.category.open = this.Data.IsCategories;
                if (this.Data.Categories.Count > 0)
                {
                    source.category.data = (from o in this.Data.Categories
                        where o.selected
                        select o.tid).ToArray<int>();
                }
                else
                {
                    // Loaded categories with none ticked give an empty array, not this fallback,
                    // so category then fails the non-empty check in the save and back rules.
                    source.category.data = this.Data.Sources.category.data;
                }
            }
            catch
            {
            }
            return source;
        }

        private void Upload(object sender, RoutedEventArgs e)
        {
            // Upload sends the signed-in user's id and the settings JSON-encoded; the callback
            // shows its message whatever the response text is.
            if (OAuth.Auth.Current.Available)
            {
                ApiSources source = this.GetSettings();
                Dictionary<string, string> data = new Dictionary<string, string>();
                data["user_id"] = OAuth.Auth.Current.oAuth.user_id.ToString();
                data["options"] = Module.JsonParser.Encode<ApiSources>(source);
                Module.Http.Post(App.CurrentApp.Api.user.auto_wallpaper_options, data, delegate(string html) {
                    MessageBox.Show("上传完毕。");
                });
            }
            else
            {
                MessageBox.Show("您需要登录才能使用此功能。");
            }
        }

        private void Download(object sender, RoutedEventArgs e) 
        {
            if (OAuth.Auth.Current.Available)
            {
                string url = App.CurrentApp.Api.user.auto_wallpaper_options;
                // A null result changes nothing and shows no message. Otherwise the three flags
                // are copied, and each loaded category is ticked only if its tid is in the
                // downloaded list.
                Action<ApiSources> act = delegate(ApiSources source) {
                    if (source != null)
                    {
                        this.Data.IsLocal = source.local.open;
                        this.Data.IsFav = source.loved.open;
                        this.Data.IsCategories = source.category.open;
                        foreach (ApiCategory d in this.Data.Categories)
                        {
                            d.selected = source.category.data.Contains<int>(d.tid);
                            // Notify is called per item so each category's bound checkbox
                            // refreshes.
                            d.Notify();
                        }
                        MessageBox.Show("下载完毕。");
                    }
                };
                Module.JsonParser.ParseUrl<ApiSources>(url, act);
            }
            else
            {
                MessageBox.Show("您需要登录才能使用此功能。");
            }
        }


        /// <summary>
        /// Saves only when some source would yield wallpapers: local, favourites, or categories
        /// with a non-empty list. For example, local off, favourites off and categories on with
        /// nothing ticked saves nothing, and the last stored values remain. The category list
        /// setting is cleared before the source is stored.
        /// </summary>
        private void CustomPage_Unloaded(object sender, RoutedEventArgs e) 
        {
            ApiSources settings = this.GetSettings();
            bool hasSource = false;
            if (settings.local.open)
            {
                hasSource = true;
            }
            if (settings.loved.open)
            {
                hasSource = true;
            }
            if (settings.category.open && (settings.category.data.Length > 0))
            {
                hasSource = true;
            }
            if (hasSource)
            {
                Module.Settings.Set<string>("autochange.category.list", string.Empty);
                Module.Settings.Set<ApiSources>("autochange.source", settings);
            }
        }

        /// <summary>
        /// Same three-way source check as the save; when none is active, it shows a toast and
        /// returns true without reaching base.OnBack.
        /// </summary>
        public override bool OnBack()
        {
            ApiSources settings = this.GetSettings();
            bool hasSource = false;
            if (settings.local.open)
            {
                hasSource = true;
            }
            if (settings.loved.open)
            {
                hasSource = true;
            }
            if (settings.category.open && (settings.category.data.Length > 0))
            {
                hasSource = true;
            }
            if (!hasSource)
            {
                Module.Toast.Show("壁纸来源至少要选择一项。");
                return true;
            }
            return base.OnBack();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resets the selection straight away so list items act as plain rows; the reset raises
            // SelectionChanged again, but with the index already at -1 this handler changes
            // nothing more.
            ListBox listBox = sender as ListBox;
            if (listBox != null)
            {
                listBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Runs the same rule as the Unloaded save on every checkbox change, so the stored settings
        /// follow the page while it is open.
        /// </summary>
        private void CbChanged(object sender, RoutedEventArgs e)
        {
            ApiSources settings = this.GetSettings();
            bool hasSource = false;
            if (settings.local.open)
            {
                hasSource = true;
            }
            if (settings.loved.open)
            {
                hasSource = true;
            }
            if (settings.category.open && (settings.category.data.Length > 0))
            {
                hasSource = true;
            }
            if (hasSource)
            {
                Module.Settings.Set<string>("autochange.category.list", string.Empty);
                Module.Settings.Set<ApiSources>("autochange.source", settings);
            }
        }

        private void HistoryClick(object sender, MouseButtonEventArgs e)
        {
            App.NavigationWindow.Navigate(new History());
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Deletes the temp folder's files and then its subfolders recursively. An
                // exception such as a locked file stops the loop and skips the toast. A missing
                // folder still shows the toast.
                DirectoryInfo tempFolder = new DirectoryInfo(Module.Folder.TempFolder);
                if (tempFolder.Exists)
                {
                    foreach (FileInfo f in tempFolder.GetFiles())
                    {
                        f.Delete();
                    }
                    foreach (DirectoryInfo d in tempFolder.GetDirectories())
                    {
                        d.Delete(true);
                    }
                }
                Module.Toast.Show("清理完毕.");
            }
            catch
            {
            }
        }

        private void btnGoWindows8_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://apps.microsoft.com/windows/app/hd/YOUR_STORE_APP_ID");
        }


        /// <summary>
        /// GoTab turns these values into the tab tags "common", "theme" and "auto".
        /// </summary>
        public enum Tab
        {
            Common,
            Theme,
            Auto
        }
    }
}
