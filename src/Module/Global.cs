/*
 * Downloads the wallpaper image for an API item, sets it, reports the outcome with toasts and
 * records it in History. DownloadAndSetup uses mQueue to keep the same item from starting twice.
 * Download then fetches the original image asynchronously to a temporary file and passes a state
 * object carrying the callback to the WebClient completion handler. When an item has no original
 * URL, its small image is set directly.
 */
using GalaSoft.MvvmLight.Command;
using DorreTor.Api;
using DorreTor.OAuth;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Windows;

namespace DorreTor.Module
{
    public partial class Global
    {
        /// <summary>
        /// Returns the instance stored under the application resource key "global". When no such
        /// resource exists, each call builds a new, unshared instance, so its download queue is not
        /// shared either.
        /// </summary>
        public static Global Current
        {
            get
            {
                if (Application.Current.Resources.Contains("global"))
                {
                    return Application.Current.Resources["global"] as Global;
                }

                return new Global();
            }
        }

        public RelayCommand<ApiItem> DownloadCommand
        {
            get
            {
                // A new command is created on each read; executing it sets the wallpaper with the
                // default monitor value of -1.
                return new RelayCommand<ApiItem>(item => { DownloadAndSetup(item); });
            }
        }

        /// <summary>
        /// Holds the items whose download is in progress, keyed by item.key; an entry lives from
        /// the start of Download until its callback runs.
        /// </summary>
        private Dictionary<string, ApiItem> mQueue = new Dictionary<string, ApiItem>();

        private RequestCachePolicy Cache = new RequestCachePolicy(RequestCacheLevel.Revalidate);
        
        Wallpaper wallpaper = new Wallpaper();
        
        public void DownloadAndSetup(ApiItem item,int monitor=-1)
        {
            if (!string.IsNullOrEmpty(item.image.original))
            {
                if (mQueue.ContainsKey(item.key))
                {
                    Toast.Show("爱壁纸", "下载中，请稍候。");
                    return;
                }

                // The callback below removes this entry whether or not the download succeeded, so
                // a failed item can be requested again.
                mQueue[item.key] = item;

                Download(item, (obj, args) =>
                {
                    mQueue.Remove(item.key);

                    // A download that is no picture fails in SetWallpaper.
                    if (obj.succeeded && Wallpaper.SetWallpaper(obj.file,monitor))
                    {
                        //Download完成后要做什么
                        History.Add(obj.item);
                        Toast.Show("爱壁纸", "设置壁纸成功");
                    }
                    else
                    {
                        Toast.Show("爱壁纸", "下载失败，请稍后重试。");
                    }
                });
            }
            else
            {
                // With no original URL the small image (a local file) is used as is.
                if (Wallpaper.SetWallpaper(item.image.small, monitor))
                {
                    History.Add(item.image.small);
                    Toast.Show("爱壁纸", "设置壁纸成功");
                }
                else
                {
                    Toast.Show("爱壁纸", "设置壁纸失败");
                }
            }
        }

        void Download(ApiItem item, Action<dynamic, dynamic> action, dynamic args = null)
        {
            string url = item.image.original;

            WebClient client = Http.Create();
            client.CachePolicy = Cache;
            client.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);
            // The tick count of the current time gives each download its own file name in the temp
            // folder.
            string path = Path.Combine(Folder.TempFolder, DateTime.Now.Ticks.ToString());
            // The anonymous object is the UserState that the completion handler receives as its
            // state.
            client.DownloadFileAsync(new Uri(url, UriKind.Absolute)
                , path
                , new { action = action, file = path, item = item, args = args });
        }
    }
}
