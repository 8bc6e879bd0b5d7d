/*
 * Shows a FAQ page in a popup. The web control stays hidden until a storyboard finishes, then it
 * is shown and pointed at the configured FaqUrl, and Close dismisses the popup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DorreTor.Api;
using DorreTor.Data;
using DorreTor.Module;

namespace DorreTor
{
    public partial class FaqWindow : UserControl
    {
        public FaqWindow()
        {
            InitializeComponent();
        }

        private void Storyboard_Completed_1(object sender, EventArgs e)
        {
            Web.Visibility = Visibility.Visible;
            // The configured URL becomes part of the format string, so any braces in FaqUrl would
            // be read as format items along with {0} to {2}.
            string url = string.Format(System.Configuration.ConfigurationManager.AppSettings["FaqUrl"] + "?version={0}&version_code={1}&channel_id={2}", App.version, 33, Common.GetChannel());

            Web.Navigate(new Uri(url));
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            App.Root.PopupCancel(this);
        }
    }
}
