/*
 * A WPF page base class that applies the theme on every load, binds BackgroundImage to a
 * "BackgroundImage" property of its DataContext, and keeps a separate bottom bar element's
 * DataContext the same as the page's. The bar is synced from two sides: when the bar is assigned,
 * and when the page's DataContext changes. The order of the two assignments does not matter. On
 * unload it calls the overridable Release only if DestroyFlag has been set to true.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorreTor.Module
{
    /// <summary>
    /// 自定义页面基础
    /// </summary>
    public class CustomPage : Page
    {
        public CustomPage()
        {
            // Starts false, so an unloaded page keeps its state until something sets the flag to
            // true.
            DestroyFlag = false;
            Loaded += CustomPage_Loaded;
            Unloaded += CustomPage_Unloaded;
            DataContextChanged += CustomPage_DataContextChanged;
            // The path is resolved against the page's DataContext, so BackgroundImage follows
            // whichever object is set as the context.
            SetBinding(BackgroundImageProperty, "BackgroundImage");
        }

        private void CustomPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Covers the case where the bar was assigned before the DataContext. BottomBarChanging
            // covers the reverse order.
            if (BottomBar != null)
            {
                BottomBar.DataContext = DataContext;
            }
        }

        private void CustomPage_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DestroyFlag)
            {
                // Unloaded can fire more than once for the same page, so Release may run more than
                // once while the flag stays true.
                Release();
            }
        }
        /// <summary>
        /// 子页面清理
        /// </summary>
        protected virtual void Release()
        {

        }

        /// <summary>
        /// 返回事件
        /// </summary>
        /// <returns></returns>
        public virtual bool OnBack()
        {
            // The base implementation always returns false. Subclasses override it to return a
            // different result.
            return false;
        }

        /// <summary>
        /// 清理标签
        /// </summary>
        public bool DestroyFlag { get; set; }

        private void CustomPage_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs on every Loaded event, not only the first one.
            Common.SetTheme();
        }


        /// <summary>
        /// 返回开关
        /// </summary>
        public bool IsCanGoBack
        {
            get { return (bool)GetValue(IsCanGoBackProperty); }
            set { SetValue(IsCanGoBackProperty, value); }
        }

        public static readonly DependencyProperty IsCanGoBackProperty =
             DependencyProperty.Register("IsCanGoBack", typeof(bool), typeof(CustomPage), new PropertyMetadata(true));


        public string BackgroundImage
        {
            get { return (string)GetValue(BackgroundImageProperty); }
            set { SetValue(BackgroundImageProperty, value); }
        }

        public static readonly DependencyProperty BackgroundImageProperty =
            DependencyProperty.Register("BackgroundImage", typeof(string), typeof(CustomPage));
        /// <summary>
        /// 底端控制条
        /// </summary>
        public FrameworkElement BottomBar
        {
            get { return (FrameworkElement)GetValue(BottomBarProperty); }
            set { SetValue(BottomBarProperty, value); }
        }
        public static readonly DependencyProperty BottomBarProperty =
          DependencyProperty.Register("BottomBar", typeof(FrameworkElement), typeof(CustomPage), new PropertyMetadata(BottomBarChanging));

        private static void BottomBarChanging(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var bar = e.NewValue as FrameworkElement;
            if (bar != null)
            {
                // Only the new bar receives the page's current DataContext. A replaced bar keeps
                // its old DataContext, and assigning null does nothing.
                bar.DataContext = (d as FrameworkElement).DataContext;
            }
        }

        /// <summary>
        /// 顶端拉伸区
        /// </summary>
        public bool IsFullScreen
        {
            get { return (bool)GetValue(IsFullScreenProperty); }
            set { SetValue(IsFullScreenProperty, value); }
        }
        public static readonly DependencyProperty IsFullScreenProperty =
          DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(CustomPage), new PropertyMetadata(false));



        /// <summary>
        /// 联动滚动控件
        /// </summary>
        public DependencyObject ChainingScrollView
        {
            get { return (DependencyObject)GetValue(ChainingScrollViewProperty); }
            set { SetValue(ChainingScrollViewProperty, value); }
        }
        public static readonly DependencyProperty ChainingScrollViewProperty =
            DependencyProperty.Register("ChainingScrollView", typeof(DependencyObject), typeof(CustomPage), new PropertyMetadata(null));
    }



}
