/*
 * Page that loads items for a given URL through SearchData and binds that data as its DataContext.
 * Picking an item opens Detail for it. When the page loads, it puts an ad control in the root ad
 * panel and keeps the ad hidden until the request finishes. The control is reset only if ad
 * entries arrived, and its AdShowing handler copies those entries in. Unloading takes the control
 * out of the panel.
 */
using DorreTor.Data;
using DorreTor.Module;
using System.Windows;
using System.Windows.Controls;

namespace DorreTor
{
    /// <summary>
    /// Search.xaml 的交互逻辑
    /// </summary>
    public partial class Search : CustomPage
    {
        #region Data

        string mUrl;
        private SearchData Data { get; set; }

        protected override void Release()
        {
            // Data is set by the parameterless constructor, which every constructor chains to, so
            // it is not null here.
            Data.Destroy();
        }

        #endregion

        #region Constructor

        public Search()
        {
            InitializeComponent();

            this.Data = new SearchData();
            this.DataContext = Data;
        }

        /// <summary>
        /// Only this constructor subscribes to Loaded and Unloaded. A page built with the
        /// parameterless one never creates the ad control or sends the request.
        /// </summary>
        public Search(string url, string title = null)
            : this()
        {
            mUrl = url;
            Data.Title = title;
            this.Loaded += Search_Loaded;
            this.Unloaded += Search_Unloaded;
        }

        private void Search_Unloaded(object sender, RoutedEventArgs e)
        {
            // The control is only taken out of the panel and the field keeps it, so Loaded can add
            // the same instance again.
            App.Root.AdPanel.Children.Remove(AdCtrl);
        }

        AdControl AdCtrl;
        private void Search_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires again when the page is shown after navigating back: the ad control
            // taken out on Unloaded is put back, and neither it nor the request is created twice.
            if (AdCtrl != null)
            {
                App.Root.AdPanel.Children.Add(AdCtrl);
                return;
            }

            AdCtrl = new AdControl();
            AdCtrl.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            AdCtrl.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            AdCtrl.Margin = new Thickness(150, 0, 150, 0);
            App.Root.AdPanel.Children.Add(AdCtrl);

            // The variable is declared first so the lambda can unsubscribe itself, which makes the
            // request run on the control's first Loaded only.
            RoutedEventHandler adLoaded = null;
            AdCtrl.Loaded += adLoaded = (s, a) =>
            {
                AdCtrl.Loaded -= adLoaded;
                AdCtrl.AdHide();

                // The callback resets the control only when ad entries arrived; otherwise the ad
                // stays hidden.
                this.Data.request(mUrl, () =>
                {
                    if (this.Data.Ad != null && this.Data.Ad.Count > 0)
                    {
                        AdCtrl.AdReset();
                    }
                });

                // The handler replaces AdData with the page's ad entries and returns true, or
                // returns false when there are none.
                AdCtrl.AdShowing += (AdControl adc) =>
                {
                    if (this.Data.Ad != null && this.Data.Ad.Count > 0)
                    {
                        AdCtrl.AdData.Clear();
                        foreach (var one in this.Data.Ad)
                        {
                            AdCtrl.AdData.Add(one);
                        }

                        return true;
                    }

                    return false;
                };
            };
        }

        #endregion

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var view = sender as ListBox;

            if (view.SelectedIndex == -1)
            {
                return;
            }

            var item = view.SelectedItem as Api.ApiItem;

            App.NavigationWindow.Navigate(new Detail(Data.Data, item));

            // Clearing the selection lets the user pick the same item again after coming back.
            view.SelectedIndex = -1;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            App.NavigationWindow.GoBack();
        }
    }
}
