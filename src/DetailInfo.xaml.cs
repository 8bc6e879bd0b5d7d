/*
 * Shows one InfoData record in a popup and handles its clicks. Setting Info runs OnInfoChanged,
 * which makes the record the control's DataContext so the markup's bindings follow it. Picking a
 * tag opens a Search page for it and closes the popup through App.Root.PopupCancel. Picking an ad
 * opens its link and posts the ad's key back. Copy puts Info.No on the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DorreTor.Api;
using System.Diagnostics;
using DorreTor.Data;
using DorreTor.Module;

namespace DorreTor
{
    public partial class DetailInfo : UserControl
    {
        public DetailInfo()
        {
            InitializeComponent();
        }

        public InfoData Info
        {
            get { return (InfoData)GetValue(InfoProperty); }
            set { SetValue(InfoProperty, value); }
        }

        public static DependencyProperty InfoProperty = DependencyProperty.RegisterAttached("Info", typeof(InfoData), typeof(DetailInfo), new PropertyMetadata(null, new PropertyChangedCallback(OnInfoChanged)));

        public static void OnInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DetailInfo detail = (DetailInfo)d;
            // Replacing DataContext rebinds everything in the control at once, so assigning a new
            // Info refreshes the whole view.
            detail.DataContext = e.NewValue;
        }

        private void Tags_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox list = sender as ListBox;
            if (list == null || list.SelectedIndex == -1)
            {
                return;
            }

            ApiTag tag = list.SelectedItem as ApiTag;
            if (tag != null)
            {
                App.NavigationWindow.Navigate(new Search(tag.url,tag.name));
            }

            // Clearing the selection lets the same tag be picked again; it also raises
            // SelectionChanged once more, which the -1 check above returns from.
            list.SelectedIndex = -1;
            App.Root.PopupCancel(this);
        }

        private void Ads_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox list = sender as ListBox;
            if (list == null || list.SelectedIndex == -1)
            {
                return;
            }

            AdData ad = list.SelectedItem as AdData;
            if (ad == null)
            {
                return;
            }

            Uri link;
            // Only an absolute http or https link reaches Process.Start, which opens it with the
            // default handler; any other link, such as a relative path or a file link, is skipped.
            if (Uri.TryCreate(ad.Link, UriKind.Absolute, out link)
                && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(link.AbsoluteUri);
            }

            list.SelectedIndex = -1;

            // The key goes to ad.Analyze whether or not the link was opened, and the empty
            // callback drops the reply.
            IDictionary<string, string> NameValues = new Dictionary<string, string>();
            NameValues["key"] = ad.Key;
            Http.Post(ad.Analyze, NameValues, (result) =>
            {

            });
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            App.Root.PopupCancel(this);
        }

        private void Copy(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.Clipboard.SetText(Info.No);
                MessageBox.Show("已经复制到剪切板了.");
            }
            catch (Exception err)
            {
                MessageBox.Show(string.Format("复制失败: {0}", err.Message));
            }
        }
    }
}
