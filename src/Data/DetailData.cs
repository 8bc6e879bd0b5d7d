/*
 * Shows one item of a list in a single Image control and lets the user step through it. mIndex
 * points into a private copy of the list, which grows by further pages once the user nears its
 * end. Each move notifies Current, reloads the picture and may request the next page, in that
 * order. The picture first shows the small image, then the big one, and a generation counter drops
 * answers for items already left. Saving the picture goes to the download queue; setting the
 * wallpaper or lock screen goes to Global, and the results come back through ComplateDetailEvent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using DorreTor.Api;
using DorreTor.Module;

namespace DorreTor.Data
{
    /// <summary>
    /// 壁纸详情数据：当前壁纸、前后翻页、大图加载、保存、设置壁纸与锁屏
    /// </summary>
    public class DetailData : NotifyBaseClass
    {
        /// <summary>
        /// Only Download and SetLock are raised by this class; DownloadAndSetup leaves its result
        /// to Global.
        /// </summary>
        public enum ComplateState
        {
            Download,
            SetWallpaper,
            SetLock
        }

        public event Action<ComplateState> ComplateDetailEvent;

        /// <summary>
        /// Raised with the new index after the picture and page requests have started.
        /// </summary>
        public event Action<int> IndexChanged;

        private Image mImage;
        private int mIndex;
        /// <summary>
        /// Generation of LoadImage: each call increments it, and a callback carrying an older value
        /// is ignored.
        /// </summary>
        private int mLoad;
        /// <summary>
        /// Keeps at most one page request under way.
        /// </summary>
        private bool mRequesting;

        public DetailData(IEnumerable<ApiItem> list, ApiItem item, string url, Image image)
        {
            // A copy, so that pages appended later do not change the caller's collection.
            this.Items = list.ToList();
            this.mIndex = this.Items.IndexOf(item);
            // An item missing from the list is put first. With duplicates, IndexOf picks the first
            // occurrence. Either way Items is never empty, which Current relies on.
            if (this.mIndex < 0)
            {
                this.Items.Insert(0, item);
                this.mIndex = 0;
            }
            this.NextUrl = url;
            this.Ad = new List<AdData>();
            this.mImage = image;
            this.LoadImage();
            this.RequestNext();
        }

        public IList<ApiItem> Items { get; private set; }

        /// <summary>
        /// 列表的下一页，翻到末尾附近时继续请求
        /// </summary>
        public string NextUrl { get; private set; }

        public ApiItem Current
        {
            get { return this.Items[this.mIndex]; }
        }

        public bool HasNext
        {
            // With 5 items HasNext is true for indexes 0 to 3.
            get { return this.mIndex < this.Items.Count - 1; }
        }

        public bool HasPrev
        {
            get { return this.mIndex > 0; }
        }

        public void Next()
        {
            if (this.HasNext)
            {
                this.mIndex++;
                this.Changed();
            }
        }

        public void Prev()
        {
            if (this.HasPrev)
            {
                this.mIndex--;
                this.Changed();
            }
        }

        private void Changed()
        {
            this.Notify("Current");
            this.LoadImage();
            this.RequestNext();
            if (this.IndexChanged != null)
            {
                this.IndexChanged(this.mIndex);
            }
        }

        /// <summary>
        /// 离末尾不足三张时请求下一页
        /// </summary>
        private void RequestNext()
        {
            // With 10 items, index 6 returns here (6 < 7), while index 7 requests the next page. A
            // short list of three or fewer items requests at once from the constructor.
            if (this.mIndex < this.Items.Count - 3 || this.mRequesting || string.IsNullOrEmpty(this.NextUrl))
            {
                return;
            }
            this.mRequesting = true;
            JsonParser.ParseUrl<ApiList>(this.NextUrl, list =>
            {
                // Cleared before the null check, so a failed page keeps NextUrl and the next move
                // retries it.
                this.mRequesting = false;
                if (list == null)
                {
                    return;
                }
                if (list.data != null)
                {
                    foreach (var i in list.data)
                    {
                        this.Items.Add(i);
                    }
                }
                // An answer without a link ends the paging.
                this.NextUrl = list.link != null ? list.link.next : null;
            });
        }

        /// <summary>
        /// 全屏查看
        /// </summary>
        public bool Full { get; set; }

        /// <summary>
        /// 大图加载中
        /// </summary>
        public bool IsLoadBig { get; private set; }

        /// <summary>
        /// 先显示小图，再换成大图
        /// </summary>
        private void LoadImage()
        {
            // Example: the user moves on before the big image arrives. Its callback holds load 5
            // while mLoad is already 6, so it is dropped.
            var load = ++this.mLoad;
            var item = this.Current;
            // Set by the big image, so a small image arriving after it does not replace it.
            var big = false;
            // Cleared so that the previous item's picture is not shown while the new one loads.
            this.mImage.Source = null;
            this.IsLoadBig = !string.IsNullOrEmpty(item.image.big);

            LoadBitmap(item.image.small, bitmap =>
            {
                if (load == this.mLoad && !big && bitmap != null)
                {
                    this.mImage.Source = bitmap;
                }
            });
            if (this.IsLoadBig)
            {
                LoadBitmap(item.image.big, bitmap =>
                {
                    // IsLoadBig is cleared even when the big image failed; the small image then
                    // stays.
                    if (load == this.mLoad)
                    {
                        big = true;
                        this.IsLoadBig = false;
                        if (bitmap != null)
                        {
                            this.mImage.Source = bitmap;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// A file URI is read and decoded before the method returns. Other addresses download
        /// asynchronously. A bad or null url is caught, and done gets null.
        /// </summary>
        private static void LoadBitmap(string url, Action<BitmapSource> done)
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    done(Decode(url, File.ReadAllBytes(uri.LocalPath)));
                    return;
                }
                var web = Http.Create(true);
                web.DownloadDataCompleted += (s, a) =>
                {
                    web.Dispose();
                    // a.Result would throw after an error or cancellation, so both are checked
                    // first and give null instead.
                    done(a.Error == null && !a.Cancelled ? Decode(url, a.Result) : null);
                };
                web.DownloadDataAsync(uri);
            }
            catch
            {
                done(null);
            }
        }

        /// <summary>
        /// WebP is chosen by the url. OnLoad reads all the data during EndInit, and Freeze lets the
        /// bitmap be used from any thread. Any decoding failure gives null.
        /// </summary>
        private static BitmapSource Decode(string url, byte[] data)
        {
            try
            {
                if (WebP.IsWebP(url))
                {
                    return WebP.Get(data);
                }
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = new MemoryStream(data);
                bitmap.EndInit();
                bitmap.Freeze();
                return bitmap;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 广告数据列表
        /// </summary>
        public IList<AdData> Ad { get; private set; }

        /// <summary>
        /// Fills Ad from the current item's clickto.
        /// </summary>
        public bool RequestAd()
        {
            return SubjectViewModel.RequestAd(this.Ad, this.Current.clickto);
        }

        /// <summary>
        /// 保存原图到壁纸文件夹（下载队列）
        /// </summary>
        public void Download()
        {
            var item = this.Current;
            // An empty original address marks a picture that is only on disk.
            if (string.IsNullOrEmpty(item.image.original))
            {
                // 本地壁纸
                Toast.Show("爱壁纸", "壁纸已在本地");
                return;
            }
            // Named after the item key with .jpg whatever the format, e.g. key abc gives abc.jpg
            // in the image folder.
            var file = Path.Combine(Folder.ImageFolder, string.Format("{0}.jpg", item.key));
            var op = HttpDownloader.Current.Create(new Uri(item.image.original), file, HttpOperation.HttpOperationType.Wallpaper);
            op.Thumb = item.image.small;
            // A second click while the picture downloads gets the same operation: one handler.
            op.Complate -= this.op_Complate;
            op.Complate += this.op_Complate;
        }

        private void op_Complate(object sender, EventArgs e)
        {
            this.Complate(ComplateState.Download);
        }

        /// <summary>
        /// 下载并设置壁纸，monitor 为 -1 时设置全部显示器（结果由 Global 提示）
        /// </summary>
        public void DownloadAndSetup(int monitor)
        {
            Global.Current.DownloadAndSetup(this.Current, monitor);
        }

        /// <summary>
        /// 下载并设置锁屏壁纸
        /// </summary>
        public void DownloadAndSetupLock()
        {
            // Success raises SetLock; failure only shows a toast.
            Global.Current.DownloadAndSetupLock(this.Current, succeeded =>
            {
                if (succeeded)
                {
                    this.Complate(ComplateState.SetLock);
                }
                else
                {
                    Toast.Show("爱壁纸", "设置锁屏壁纸失败");
                }
            });
        }

        private void Complate(ComplateState state)
        {
            // Raised only when someone subscribed.
            if (this.ComplateDetailEvent != null)
            {
                this.ComplateDetailEvent(state);
            }
        }
    }
}
