/*
 * Runs a full-screen slideshow over a list of items that can grow while it plays. The constructor
 * copies the list, picks the start position and reads the delay and loop settings. Loading hides
 * the main window's bar and starts Next, which puts the current item's picture into film.jpg in
 * the settings folder, from a local file or a download, and arms the timer. Each tick shows
 * film.jpg on the front image, animates both images and moves on, wrapping, stopping or fetching
 * more items. Unloading shows the bar again and stops the timer.
 */
using DorreTor.Api;
using DorreTor.Module;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace DorreTor
{
    /// <summary>
    /// FilmPage.xaml 的交互逻辑
    /// </summary>
    public partial class FilmPage : Page, RandomMotion.ISize
    {
        public RandomMotion S { get; set; }
        private DispatcherTimer timer;
        /// <summary>
        /// Seconds each picture stays up (default 5, overridden by the FilmSleep setting); also the
        /// wait before leaving once a non-looping show ends.
        /// </summary>
        private int Sleep = 5;
        private bool IsLoop = true;
        /// <summary>
        /// Position of the picture being fetched or about to be shown; its parity also picks which
        /// of Image1 and Image2 is front.
        /// </summary>
        private int index;
        private IList<ApiItem> mList;
        /// <summary>
        /// Address of the next page of items; null ends paging.
        /// </summary>
        private string mUrl;
        public FilmPage(IList<ApiItem> list, ApiItem item, string url = null)
        {
            InitializeComponent();
            S = new RandomMotion(this);
            DataContext = S;
            Sleep = (int)RegistryHelper.Get("FilmSleep", Sleep);
            IsLoop = (bool)RegistryHelper.Get("FilmLoop", IsLoop);
            // A private copy, so items appended by paging never touch the caller's list.
            mList = new List<ApiItem>();
            foreach (var i in list)
            {
                mList.Add(i);
            }
            // IndexOf is taken on the caller's list, whose order matches the copy; an item not
            // found gives -1, clamped so the show starts at the first.
            index = list.IndexOf(item);
            if (index < 0) index = 0;
            mUrl = url;
            timer = new DispatcherTimer();
            timer.Tick += timer_Tick;
            Loaded += FilmPage_Loaded;
            Unloaded += FilmPage_Unloaded;
        }

        void FilmPage_Unloaded(object sender, RoutedEventArgs e)
        {
            App.CurrentApp.MainWindow.IsShowBar = true;
            timer.Stop();
        }

        void FilmPage_Loaded(object sender, RoutedEventArgs e)
        {
            App.CurrentApp.MainWindow.IsShowBar = false;

            // No wait for the first picture: it is shown as soon as it is ready.
            Next(false);
        }

        /// <summary>
        /// The tick is due Sleep seconds after the fetch began, not after it ended. With Sleep 5, a
        /// 2 s download leaves 3 s on the timer; a 7 s one gives a negative value, so the tick
        /// fires at once.
        /// </summary>
        private void Next(bool wait = true)
        {
            var startTime = DateTime.Now;
            // The big picture is used when present, else the small one.
            var uri = new Uri(mList[index].image.big ?? mList[index].image.small);
            if (uri.Scheme.Equals("file", StringComparison.OrdinalIgnoreCase))
            {
                // Local files are copied to the same path a download writes, so the tick only ever
                // reads film.jpg.
                var filepath = Path.Combine(Folder.SettingsFolder, "film.jpg");
                File.Copy(uri.LocalPath, filepath, true);

                var ticks = (startTime.AddSeconds(Sleep) - DateTime.Now).Ticks;
                if (ticks < 0 || !wait) ticks = 0;
                // Stopping first restarts the countdown with the new interval.
                timer.Stop();
                timer.Interval = TimeSpan.FromTicks(ticks);
                timer.Start();
                return;
            }
            var web = Http.Create(true);
            web.DownloadDataCompleted += (s, args) =>
            {
                var filepath = Path.Combine(Folder.SettingsFolder, "film.jpg");
                // A page already left does not start the timer again. A failed download (a
                // timeout, a 404) leaves film.jpg as it was: the picture shown stays one turn more
                // and the show goes on, unless there is no film.jpg to show yet.
                if (IsLoaded && (args.Error == null || File.Exists(filepath)))
                {
                    // WebP is detected from the address, not the data, and re-encoded as JPEG at
                    // quality 90.
                    if (args.Error == null && WebP.IsWebP(uri.AbsoluteUri))
                    {
                        var bitmap = WebP.Get(args.Result);
                        var encoder = new JpegBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(bitmap));
                        encoder.QualityLevel = 90;
                        using (var stream = new FileStream(filepath, FileMode.Create, FileAccess.Write))
                        {
                            encoder.Save(stream);
                        }
                    }
                    else if (args.Error == null)
                    {
                        using (var stream = new FileStream(filepath, FileMode.Create, FileAccess.Write))
                        {
                            stream.Write(args.Result, 0, args.Result.Length);
                        }
                    }

                    var ticks = (startTime.AddSeconds(Sleep) - DateTime.Now).Ticks;
                    if (ticks < 0 || !wait) ticks = 0;
                    timer.Stop();
                    timer.Interval = TimeSpan.FromTicks(ticks);
                    timer.Start();
                }
            };
            web.DownloadDataAsync(uri);
        }

        void timer_Tick(object sender, EventArgs e)
        {
            var filepath = Path.Combine(Folder.SettingsFolder, "film.jpg");
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = Common.ConvertFileToMemory(filepath);
            bitmap.EndInit();

            Fore.Source = bitmap;
            // The timer fires once per picture; Next arms it again.
            timer.Stop();

            S.Rand();
            var storyA = (Storyboard)FindResource("StoryA");
            var storyB = (Storyboard)FindResource("StoryB");
            // Front and back are picked before index moves on. At index 0, Image1 is front; after
            // the increment index is 1, so Image2 is front on the next tick.
            Panel.SetZIndex(Fore, 2);
            Panel.SetZIndex(Back, 1);
            storyA.Begin(Fore);
            storyB.Begin(Back);

            index++;
            if (index >= mList.Count)
            {
                if (IsLoop)
                {
                    index = 0;
                    Next();
                }
                else
                {
                    Toast.Show("播放完毕");
                    timer.Stop();

                    // A separate one-shot timer leaves the page after Sleep seconds;
                    // NavigationService is checked because the page may already be gone.
                    var stop = new DispatcherTimer();
                    stop.Interval = TimeSpan.FromSeconds(Sleep);
                    stop.Tick += (s, a) =>
                        {
                            stop.Stop();
                            if (NavigationService != null)
                                NavigationService.GoBack();
                        };
                    stop.Start();
                }
                return;
            }
            Next();
            // Fetching starts within three items of the end: with 20 items, index 17 triggers it.
            // A null result leaves mUrl unchanged, so a later tick asks again.
            if (index >= mList.Count - 3 && !string.IsNullOrEmpty(mUrl))
            {
                JsonParser.ParseUrl<ApiList>(mUrl, (list) =>
                {
                    if (list == null) return;
                    if (list.data != null)
                    {
                        foreach (var i in list.data)
                        {
                            mList.Add(i);
                        }
                    }
                    if (list.link != null)
                        mUrl = list.link.next;
                    else mUrl = null;
                });
            }
        }

        public Image Back
        {
            get { return index % 2 == 0 ? Image2 : Image1; }
        }

        public Image Fore
        {
            get { return index % 2 != 0 ? Image2 : Image1; }
        }

        private void Root_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any mouse press on the page leaves the show.
            NavigationService.GoBack();
        }

        /// <summary>
        /// Size of the root grid, given through RandomMotion.ISize. It is 0 until layout has run.
        /// </summary>
        public double W()
        {
            return Root.ActualWidth;
        }

        public double H()
        {
            return Root.ActualHeight;
        }
    }
}
