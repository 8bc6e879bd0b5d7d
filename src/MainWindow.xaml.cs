/*
 * Shell window in which pages navigate inside frame1. After each load, the bottom bar, the
 * background binding and the back button follow the current CustomPage. Popups stack in
 * PopupPanel, which stays visible while any child remains. Toast shows one message at a time.
 * Closing only hides the window unless App.exit is true.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using DorreTor.Module;

namespace DorreTor
{
    /// <summary>
    /// 主窗口：页面框架 frame1、顶端与底端控制条、广告层、弹出层和提示
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The latest timer is kept so that a new toast stops the old one. Otherwise an earlier
        /// timer could hide a newer message early.
        /// </summary>
        DispatcherTimer mToastTimer;

        public MainWindow()
        {
            InitializeComponent();
            // Dragging is on by default; the TopBar handler checks this flag.
            this.IsMove = true;
        }

        /// <summary>
        /// 是否显示顶端和底端控制条（全屏预览、幻灯片时隐藏）
        /// </summary>
        public bool IsShowBar
        {
            get { return this.TopBar.Visibility == Visibility.Visible; }
            set
            {
                // Both bars follow one flag, while the getter reads only TopBar.
                this.TopBar.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                this.BottomPanel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 是否可以拖动窗口
        /// </summary>
        public bool IsMove { get; set; }

        /// <summary>
        /// 弹出层
        /// </summary>
        public void Popup(FrameworkElement element)
        {
            this.PopupPanel.Children.Add(element);
            this.PopupPanel.Visibility = Visibility.Visible;
        }

        public void PopupCancel(FrameworkElement element)
        {
            this.PopupPanel.Children.Remove(element);
            // The panel hides only when its last popup is removed, so closing one of two popups
            // keeps the other showing.
            if (this.PopupPanel.Children.Count == 0)
            {
                this.PopupPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 提示，3 秒后消失
        /// </summary>
        public void Toast(string title, string msg)
        {
            this.ToastTitle.Text = title;
            this.ToastMessage.Text = msg;
            this.ToastPanel.Visibility = Visibility.Visible;
            // For example, a toast at 0 s and another at 2 s stop the first timer, so the panel
            // stays until 5 s.
            if (this.mToastTimer != null) this.mToastTimer.Stop();
            this.mToastTimer = Common.RunDelay(delegate()
            {
                this.ToastPanel.Visibility = Visibility.Collapsed;
            }, TimeSpan.FromSeconds(3));
        }

        /// <summary>
        /// 后退离开的页面不再回来，打上清理标签（页面 Unloaded 时 Release）
        /// </summary>
        private void frame1_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Only back navigation marks the page being left; pages left by a new navigation stay
            // in the journal.
            if (e.NavigationMode == NavigationMode.Back)
            {
                var page = this.frame1.Content as CustomPage;
                if (page != null)
                {
                    page.DestroyFlag = true;
                }
            }
        }

        private void frame1_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // 到了首页，之前的页面（启动页）都不要了
            if (e.Content is MainPage)
            {
                // Every journal entry is dropped when MainPage arrives, so back never reaches the
                // pages before it and the back button hides.
                while (this.frame1.CanGoBack)
                {
                    this.frame1.RemoveBackEntry();
                }
            }

            var page = e.Content as CustomPage;
            this.BottomBar.Content = page != null ? page.BottomBar : null;
            if (page != null)
            {
                // Binding to the page's BackgroundImage means later changes on the page update the
                // window background. Content that is not a CustomPage clears the binding so that
                // the previous image does not linger.
                this.PageBackground.SetBinding(System.Windows.Controls.Image.SourceProperty, new Binding("BackgroundImage") { Source = page });
            }
            else
            {
                BindingOperations.ClearBinding(this.PageBackground, System.Windows.Controls.Image.SourceProperty);
            }
            // The button is shown only when the journal has an entry and the current CustomPage,
            // if any, allows going back.
            this.btnBack.Visibility = this.frame1.CanGoBack && (page == null || page.IsCanGoBack) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            var page = this.frame1.Content as CustomPage;
            // OnBack returning true means the page handled back itself, so no journal navigation
            // happens.
            if (page != null && page.OnBack())
            {
                return;
            }
            if (this.frame1.CanGoBack)
            {
                this.frame1.GoBack();
            }
        }

        private void TopBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsMove)
            {
                // DragMove needs the left button down, which this handler's event ensures.
                this.DragMove();
            }
        }

        private void Min_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Max_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = this.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 不是退出时，关闭只是隐藏到托盘
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Unless App.exit is true, the close is cancelled and the window is only hidden, so
            // the app keeps running.
            if (!App.exit)
            {
                e.Cancel = true;
                this.Hide();
            }
        }
    }
}
