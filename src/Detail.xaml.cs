/*
 * Code-behind for the page that shows one picture from a list and lets the user page through it,
 * save it, set it as wallpaper or lock screen, and open puzzle, slideshow, tag, info and share
 * views. The constructor builds a DetailData from the list; this object becomes the DataContext
 * and reports finished actions, which appear as toasts. Loaded places an AdControl in
 * App.Root.AdPanel and hooks index changes and App.Root's key and wheel events; Unloaded removes
 * them again. Paging runs in two stages: a handler starts a *_pre storyboard, and that
 * storyboard's Completed handler moves Data and plays the follow-up animation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using DorreTor.Data;
using DorreTor.Api;
using DorreTor.Module;

namespace DorreTor
{
    /// <summary>
    /// Detail.xaml 的交互逻辑
    /// </summary>
    public partial class Detail : CustomPage
    {
        DetailData Data { get; set; }
        AdControl AdCtrl;
        public Detail()
        {
            this.InitializeComponent();
            this.Loaded += Detail_Loaded;
            this.Unloaded += Detail_Unloaded;
        }
        public Detail(IEnumerable<ApiItem> list, ApiItem item, string url)
            : this()
        {
            Data = new DetailData(list, item, url, this.image);
            Data.ComplateDetailEvent += Data_ComplateDetailEvent;
            this.DataContext = Data;
        }
        public Detail(IEnumerable<ApiItem> list, ApiItem item)
            : this(list, item, null)
        {

        }

        private void timer_Tick(object sender, EventArgs e)
        {

        }

        private void Detail_Unloaded(object sender, RoutedEventArgs e)
        {
            // These handlers are attached to App.Root rather than to this page, so they must be
            // removed here or they would keep calling into the page after it leaves.
            App.Root.AdPanel.Children.Clear();
            Data.IndexChanged -= Data_IndexChanged;
            App.Root.KeyDown -= Root_KeyDown;
            App.Root.MouseWheel -= Root_MouseWheel;
            // The next page opens with the bars shown, and Detail comes back out of full view.
            if (this.Data.Full)
            {
                this.Data.Full = false;
                App.CurrentApp.MainWindow.IsShowBar = true;
            }
        }

        private void Detail_Loaded(object sender, RoutedEventArgs e)
        {
            AdCtrl = new AdControl();
            AdCtrl.HorizontalAlignment = HorizontalAlignment.Right;
            AdCtrl.VerticalAlignment = VerticalAlignment.Top;
            AdCtrl.Margin = new Thickness(0, 0, 200, 0);
            App.Root.AdPanel.Children.Add(AdCtrl);
            // The ad starts hidden and is reset only if the current item is an ad. This covers the
            // first item, because Data_IndexChanged acts only after AdCtrl has loaded.
            AdCtrl.Loaded += (s, a) =>
            {
                AdCtrl.AdHide();
                if (Data.Current.IsAd)
                {
                    AdCtrl.AdReset();
                }
            };


            // Syncs the ad with the current item now; the handler does not read its argument.
            Data_IndexChanged(0);
            Data.IndexChanged += Data_IndexChanged;
            App.Root.KeyDown += Root_KeyDown;
            App.Root.MouseWheel += Root_MouseWheel;


            // Returning true lets the ad show, with AdData refilled from Data.Ad; when
            // Data.RequestAd fails it returns false and the old AdData stays as it was.
            AdCtrl.AdShowing += (s) =>
            {
                if (Data.RequestAd())
                {
                    AdCtrl.AdData.Clear();
                    foreach (var ad in Data.Ad)
                    {
                        AdCtrl.AdData.Add(ad);
                    }
                    return true;
                }
                return false;
            };
        }

        private void Root_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel up goes to the previous picture and wheel down to the next, through the same
            // guarded button handlers.
            if (e.Delta > 0)
            {
                btnRight_Click(null, null);
            }
            else
            {
                btnLeft_Click(null, null);
            }
        }

        private void Root_KeyDown(object sender, KeyEventArgs e)
        {
            // The Left arrow maps to btnRight (previous) and the Right arrow to btnLeft (next);
            // the button names follow the slide direction, not the paging direction.
            if (e.Key == Key.Left)
            {
                btnRight_Click(null, null);
            }
            else if (e.Key == Key.Right)
            {
                btnLeft_Click(null, null);
            }
        }

        private void Data_IndexChanged(int newindex)
        {
            // Nothing happens before the ad control has loaded; after that, an ad item resets the
            // ad and any other item hides it.
            if (AdCtrl.IsLoaded)
            {
                if (Data.Current.IsAd)
                {
                    AdCtrl.AdReset();
                }
                else
                {
                    AdCtrl.AdHide();
                }
            }
        }

        private void Data_ComplateDetailEvent(DetailData.ComplateState state)
        {
            // States other than these three show no toast.
            switch (state)
            {
                case DetailData.ComplateState.Download:
                    Toast.Show("爱壁纸", "保存成功");
                    break;
                case DetailData.ComplateState.SetWallpaper:
                    Toast.Show("爱壁纸", "设置壁纸成功");
                    break;
                case DetailData.ComplateState.SetLock:
                    Toast.Show("爱壁纸", "设置锁屏壁纸成功");
                    break;
            }
        }
        /// <summary>
        /// 后退
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            App.NavigationWindow.GoBack();
        }
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
       private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Data.Download();
        }
        /// <summary>
        /// 设置壁纸，系统支持多屏，对应当前主屏幕索引，否则-1为全部显示器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSet_Click(object sender, RoutedEventArgs e)
        {
            // The monitor count is queried only when Hardware reports Windows 8; otherwise it is
            // 0, and the wallpaper goes to all monitors (-1).
            var count = Hardware.Current.IsWindows8 ? DesktopWallpaper.MonitorCount : 0;
            if (count > 1)
            {
                var menu = new ContextMenu();
                var allitem = new MenuItem() { Header = "全部显示器" };
                allitem.Click += (s, a) => { Data.DownloadAndSetup(-1); };
                menu.Items.Add(allitem);
                // Example with 3 monitors: the menu holds the all-monitors entry (-1), then three
                // items tagged 0, 1 and 2 and numbered 1 to 3. Each click passes its own item's
                // Tag because item is declared inside the loop.
                for (uint i = 0; i < count; i++)
                {
                    var item = new MenuItem() { Header = string.Format("第{0}显示器", i + 1) };
                    item.Tag = (int)i;
                    item.Click += (s, a) =>
                    {
                        Data.DownloadAndSetup((int)item.Tag);
                    };
                    menu.Items.Add(item);
                }
                menu.PlacementTarget = sender as Button;
                menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
                menu.IsOpen = true;
            }
            else
            {
                Data.DownloadAndSetup(-1);
            }
        }
        /// <summary>
        /// 移动到下一个图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void move_left_pre_Completed(object sender, EventArgs e)
        {
            // Data moves forward only after the exit animation has finished; the entry animation
            // then plays for the new picture.
            Data.Next();
            Storyboard sb = (Storyboard)this.FindResource("move_left");
            sb.Begin();

            App.CurrentApp.adCount++;
            // A recommendation pops up every adPower*10 forward pages: with adPower 1 on the
            // tenth, twentieth and so on. DetailAd resets adCount to 0 when it finds an app, and
            // clicking through in it sets adPower to 2, which stretches the interval to 20.
            if (App.CurrentApp.adCount % (App.CurrentApp.adPower * 10) == 0)
            {
                var app = DetailAd.Random();
                if (app != null)
                {
                    // The popup is a square sized from the root's smaller side: on a 1300x800
                    // window it is 800/1.3, about 615 pixels.
                    double s = Math.Min(App.Root.ActualWidth, App.Root.ActualHeight);
                    var c = new DetailAd(app) { Width = s / 1.3f, Height = s / 1.3f };
                    App.Root.Popup(c);
                }
            }

        }
        /// <summary>
        /// 返回上一个图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void move_right_pre_Completed(object sender, EventArgs e)
        {
            Data.Prev();
            Storyboard sb = (Storyboard)this.FindResource("move_right");
            sb.Begin();
        }
        /// <summary>
        /// 向前翻
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRight_Click(object sender, RoutedEventArgs e)
        {
            // ShowInfo always returns false, so only HasPrev decides whether the animation starts.
            if (!ShowInfo && Data.HasPrev)
            {
                Storyboard sb = (Storyboard)this.FindResource("move_right_pre");
                sb.Begin();
            }
        }
        /// <summary>
        /// 向后翻
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLeft_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowInfo && Data.HasNext)
            {
                Storyboard sb = (Storyboard)this.FindResource("move_left_pre");
                sb.Begin();
            }
        }
        /// <summary>
        /// 设置锁屏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLock_Click(object sender, RoutedEventArgs e)
        {
            // Setting the lock-screen image is tried only for an administrator account; otherwise
            // a message explains why it cannot be done.
            if (Common.IsAdministrator)
            {
                Data.DownloadAndSetupLock();
            }
            else
            {
                MessageBox.Show("您所在的账户没有管理员权限，无法执行设置锁屏壁纸本操作。");
            }
        }
        /// <summary>
        /// 标签项，跳转到相应搜索列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;
            // Resetting SelectedIndex to -1 below raises this event again; this return ends that
            // second pass, and the reset lets the same tag be chosen again later.
            if (lb.SelectedIndex == -1) return;
            ApiTag tag = lb.SelectedItem as ApiTag;
            NavigationService.Navigate(new Search(tag.url, tag.name));
            lb.SelectedIndex = -1;
        }


        /// <summary>
        /// 是否显示信息页
        /// </summary>
        public bool ShowInfo
        {
            get
            {
                return false;
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.LeftButton == MouseButtonState.Released && e.ChangedButton == MouseButton.Left)
            {
                // A left-button click toggles full view: entering it hides the ad and the main
                // window bars, and leaving it restores the bars and checks the ad again for the
                // current item.
                var full = !this.Data.Full;
                this.Data.Full = full;
                if (full)
                {
                    this.AdCtrl.AdHide();
                }
                else
                {
                    Data_IndexChanged(0);
                }
                App.CurrentApp.MainWindow.IsShowBar = !full;
            }
        }
        private void btnShare_Click(object sender, RoutedEventArgs e)
        {
            OAuth.Auth.Current.Share(App.Root, Data.Current, sender as UIElement);
        }

        private void btnPuzzle_Click(object sender, RoutedEventArgs e)
        {
            // A null key is passed on as an empty string.
            var key = Data.Current.key == null ? string.Empty : Data.Current.key;
            // The big image is used when the item has one, but not while it is still loading, in
            // which case a wait toast shows instead; without a big image the small one is used.
            if (!string.IsNullOrEmpty(Data.Current.image.big))
            {
                if (Data.IsLoadBig)
                {
                    Toast.Show("请等待加载完成.");
                    return;
                }
                new Game.PuzzleInfo(key, Data.Current.image.big).Go(null);
            }
            else
            {
                new Game.PuzzleInfo(key, Data.Current.image.small).Go(null);
            }
        }

        private void btnFilm_Click(object sender, RoutedEventArgs e)
        {
            var film = new FilmControl();
            App.Root.Popup(film);
            film.OnPlay += (s, a) =>
            {
                // The slideshow gets the list, the current item and the next-page url, so it can
                // continue from this picture.
                NavigationService.Navigate(new FilmPage(Data.Items, Data.Current, Data.NextUrl));
            };
        }

        /// <summary>
        /// 编辑标签
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTag_Click(object sender, RoutedEventArgs e)
        {
            if (OAuth.Auth.Current.Available)
            {
                // Tagging needs a signed-in account; the popup takes two thirds of the root's
                // width and height.
                var c = new DetailTaging(Data.Current) { Width = App.Root.ActualWidth / 1.5, Height = App.Root.ActualHeight / 1.5 };
                App.Root.Popup(c);
            }
            else
            {
                MessageBox.Show("您需要登录才能使用此功能.");
            }
        }

        private void btnInfo_Click(object sender, RoutedEventArgs e)
        {
            var c = new DetailInfo()
            {
                Width = App.Root.ActualWidth / 1.5,
                Height = App.Root.ActualHeight / 1.5,
                Info = new InfoData(Data.Current)
            };
            App.Root.Popup(c);
        }

        private void btnMore_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                // The button's own context menu is opened above it in code, on a normal click.
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
                button.ContextMenu.IsOpen = true;
            }
        }
    }
}
