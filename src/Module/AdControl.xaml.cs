/*
 * Hosts a slide-out ad panel whose state is read from the vertical offset of AdHandle's
 * TranslateTransform: positive means shown, negative means hidden, zero means at rest. Clicking
 * the handle either opens the panel after an AdShowing veto check and a 50 ms delay, or plays the
 * reset storyboard. Size changes republish the two computed heights and replay a second reset.
 * Choosing a listed ad opens its link and posts its key to its analysis address.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Windows.Media.Animation;
using System.Windows.Input;
using DorreTor.Data;

namespace DorreTor.Module
{
    /// <summary>
    /// This is a simple Ad control with open and close animation
    /// </summary>
    public sealed partial class AdControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Handlers return false to veto opening; with several handlers attached, only the last
        /// one's return value decides.
        /// </summary>
        public delegate Boolean AdShowingDelegate(AdControl ad);

        public IList<AdData> AdData { get; set; }

        private AdShowingDelegate adShowing;
        private PropertyChangedEventHandler propertyChanged;

        public AdControl()
        {
            InitializeComponent();

            // An ObservableCollection raises change notifications on add and remove, but the
            // setter can still swap in any other list.
            this.AdData = new ObservableCollection<AdData>();

            // Makes this control the binding source for its own markup, so bindings without
            // another source read its properties.
            this.DataContext = this;
        }

        /// <summary>
        /// Check if ad is down
        /// </summary>
        public Boolean IsShow
        {
            get
            {
                double h = (double)this.AdHandle.RenderTransform.GetValue(TranslateTransform.YProperty);

                // At exactly zero both IsShow and IsHide are false, which is the resting position.
                return h > 0;
            }
        }

        /// <summary>
        /// Check if ad is up
        /// </summary>
        public Boolean IsHide
        {
            get
            {
                double h = (double)this.AdHandle.RenderTransform.GetValue(TranslateTransform.YProperty);

                return h < 0;
            }
        }

        /// <summary>
        /// Fire when ad is showing
        /// </summary>
        public event AdShowingDelegate AdShowing
        {
            add { adShowing += value; }
            remove { adShowing -= value; }
        }

        /// <summary>
        /// Reset ad position
        /// </summary>
        public void AdReset()
        {
            // Nothing plays at offset zero; either nonzero offset plays the same sbReset
            // storyboard.
            if (IsShow)
            {
                Storyboard sb = this.FindResource("sbReset") as Storyboard;

                sb.Begin();
            }
            else if (IsHide)
            {
                Storyboard sb = this.FindResource("sbReset") as Storyboard;

                sb.Begin();
            }
        }

        /// <summary>
        /// Slow open ad
        /// </summary>
        public void AdShow()
        {
            Boolean allow = true;
            if (adShowing != null)
            {
                allow = adShowing(this);
            }

            if (allow)
            {
                // The first tick stops the timer, so sbShow begins once, about 50 ms after the
                // call.
                DispatcherTimer tm = new DispatcherTimer();
                tm.Interval = TimeSpan.FromMilliseconds(50);
                tm.Tick += delegate (object s, EventArgs e)
                {
                    tm.Stop();

                    Storyboard sb = this.FindResource("sbShow") as Storyboard;

                    sb.Begin();
                };
                tm.Start();
            }
        }

        /// <summary>
        /// Fast close ad
        /// </summary>
        public void AdHide()
        {
            Storyboard sb = this.FindResource("sbHide") as Storyboard;

            sb.Begin();
        }

        public double AdHeight
        {
            get
            {
                // Negative panel height minus a 5-pixel margin, e.g. a 100-pixel panel gives -105.
                return AdPanel.ActualHeight * -1 - 5;
            }
        }

        public double AdHandleHeight
        {
            get
            {
                // Panel height less two thirds of the handle height, e.g. panel 100 and handle 30
                // give 100 - 20 = 80.
                return AdPanel.ActualHeight - (AdHandle.ActualHeight / 1.5);
            }
        }

        private void Ad_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Both heights depend on ActualHeight, so listeners are told to re-read them whenever
            // the size changes.
            this.OnPropertyChanged("AdHeight");
            this.OnPropertyChanged("AdHandleHeight");

            Storyboard sb = this.FindResource("sbReset2") as Storyboard;
            sb.Begin();
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChanged += value; }
            remove { propertyChanged -= value; }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so a handler removed on another thread between the check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = this.propertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void AdHandle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Marks the click handled so it stops bubbling to parent elements.
            e.Handled = true;

            double y = (double)this.AdHandle.RenderTransform.GetValue(TranslateTransform.YProperty);
            // Only the resting offset opens the panel; a shown or hidden panel is returned to rest
            // instead.
            if (y == 0)
            {
                this.AdShow();
            }
            else
            {
                this.AdReset();
            }
        }

        private void Ads_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox ads = sender as ListBox;
            // Setting SelectedIndex to -1 below raises this event again, and this check ends that
            // second call.
            if (ads.SelectedIndex == -1)
                return;

            AdData ad = ads.SelectedItem as AdData;
            try
            {
                // Failures to open the link are swallowed, so the selection is still cleared and
                // the click still reported.
                Process.Start(ad.Link);
            }
            catch { }

            // Reset selected index
            ads.SelectedIndex = -1;

            IDictionary<string, string> args = new Dictionary<string, string>();
            args["key"] = ad.Key;
            // The empty callback discards the reply.
            Http.Post(ad.Analyze, args, delegate (string r) { });
        }

        private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
