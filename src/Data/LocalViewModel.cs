/*
 * Shows the JPEG wallpapers kept in Folder.ImageFolder and Folder.ImageIncFolder, and lets the
 * user delete one, open it in the Detail page, import an image or open the folder. The constructor
 * calls RequestLocal, which queues the files once and starts a DispatcherTimer. Each tick moves up
 * to four files into Data on the UI thread until the queue is empty, then stops the timer. Items
 * carry only the local path in image.small and, when the file name matches the key pattern, a
 * detail URL built from the API's showinfo template.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using GalaSoft.MvvmLight.Command;
using DorreTor.Api;
using DorreTor.Module;
using Application = System.Windows.Application;
using Bitmap = System.Drawing.Bitmap;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;

namespace DorreTor.Data
{
    public class LocalViewModel : NotifyBaseClass
    {
        public ObservableCollection<ApiItem> Data { get; set; }

        public LocalViewModel()
        {
            Data = new ObservableCollection<ApiItem>();
            RequestLocal();
        }

        public RelayCommand<ApiItem> DeleteClickCommand
        {
            get
            {
                // Deletes the file at image.small, the local path set in timer_Tick, and removes
                // the item only after the delete succeeds; an IOException keeps it in the list,
                // and other exceptions are not caught here.
                return new RelayCommand<ApiItem>(item =>
                {
                    if (MessageBox.Show("要删除这张壁纸吗？", "删除确认", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        try
                        {
                            File.Delete(item.image.small);
                            Data.Remove(item);
                        }
                        catch (IOException)
                        {
                            MessageBox.Show("文件被占用，请稍后重试？", "删除失败");
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Unanchored, so it matches anywhere in a base name, for example 123456-789 or
        /// 1234567,890, but not 1234-567, whose first run has only four digits.
        /// </summary>
        private Regex regex = new Regex(@"\d{5,9}[,-]\d{3}");

        /// <summary>
        /// Null until the first RequestLocal; once it is set, later calls do nothing, so files are
        /// queued and the timer started once per instance.
        /// </summary>
        private Queue<FileInfo> pending;

        public void RequestLocal()
        {
            if (pending == null)
            {
                pending = new Queue<FileInfo>();
                var folders = new[] { Folder.ImageFolder, Folder.ImageIncFolder };
                foreach (var folder in folders)
                {
                    try
                    {
                        var di = new DirectoryInfo(folder);
                        // Files are ordered newest first within each folder, with ImageFolder
                        // before ImageIncFolder; a folder that can't be read is skipped by the
                        // empty catch.
                        var files = di.GetFiles("*.jpg", SearchOption.TopDirectoryOnly).OrderByDescending(o => o.LastWriteTime);
                        foreach (var info in files)
                        {
                            pending.Enqueue(info);
                        }
                    }
                    catch
                    {
                    }
                }

                var timer = new System.Windows.Threading.DispatcherTimer();
                // At four files per 250 ms tick, 40 files take ten ticks to load, plus one more
                // tick that finds the queue empty and stops the timer.
                timer.Interval = TimeSpan.FromMilliseconds(250);
                timer.Tick += timer_Tick;
                timer.Start();
            }
        }

        void timer_Tick(object sender, EventArgs e)
        {
            if (pending.Count == 0)
            {
                var t = sender as System.Windows.Threading.DispatcherTimer;
                t.Stop();
                return;
            }

            var i = 0;
            // The test i++ < 4 passes for i = 0 to 3, giving at most four items per tick.
            while (i++ < 4 && pending.Count > 0)
            {
                var info = pending.Dequeue();
                string detailUrl = null;
                if (App.CurrentApp.Api != null)
                {
                    var d = info.Name.LastIndexOf('.');
                    // The key is the base name without extension, for example 123456-789.jpg gives
                    // 123456-789, which replaces {key}; without a loaded Api no item gets a detail
                    // URL.
                    var skey = info.Name.Substring(0, d);
                    if (regex.IsMatch(skey))
                    {
                        detailUrl = App.CurrentApp.Api.more.showinfo.Replace("{key}", skey);
                    }
                }
                Data.Add(new ApiItem { image = new ApiImage { small = info.FullName }, detail = detailUrl });
            }
        }

        public RelayCommand<object> ItemClickCommand
        {
            get
            {
                return new RelayCommand<object>(i =>
                {
                    if (i is ApiItem)
                    {
                        // Detail gets every item in Data plus the clicked one; a parameter that
                        // isn't an ApiItem is ignored.
                        App.NavigationWindow.Navigate(new Detail(Data.Where(o => o is ApiItem).Select(o => o as ApiItem), i as ApiItem));
                    }
                });
            }
        }

        public RelayCommand<string> ButtonClickCommand
        {
            get
            {
                return new RelayCommand<string>(op =>
                {
                    switch (op)
                    {
                        case "include":
                            {
                                var dialog = new OpenFileDialog();
                                if (dialog.ShowDialog() == DialogResult.OK)
                                {
                                    Bitmap src;
                                    try
                                    {
                                        src = new Bitmap(dialog.FileName);
                                    }
                                    // A file that is not an image is not imported.
                                    catch (ArgumentException)
                                    {
                                        break;
                                    }
                                    // Only a non-empty image is saved, re-encoded as JPEG under a
                                    // name made of the current time down to the second.
                                    if (src.Width*src.Height > 0)
                                    {
                                        var des = Path.Combine(Folder.ImageIncFolder,
                                            DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg");
                                        src.Save(des, System.Drawing.Imaging.ImageFormat.Jpeg);
                                    }
                                    // Releases the bitmap, which holds the chosen file open while
                                    // it is alive.
                                    src.Dispose();
                                }
                            }
                            break;
                        case "auto":
                            {
                                App.NavigationWindow.Navigate(new Setup(Setup.Tab.Auto));
                            }
                            break;
                        case "view":
                            {
                                // Opens ImageFolder through the shell; imported images in
                                // ImageIncFolder are not in it.
                                System.Diagnostics.Process.Start(Folder.ImageFolder);
                            }
                            break;
                    }
                });
            }
        }
    }
}
