/*
 * Shows the account or login web page inside a popup, using a Windows Forms WebBrowser placed in a
 * WindowsFormsHost. The browser is created only once the opening storyboard completes. It is given
 * a ScriptNotify object for page script, and the window title follows the document title.
 */
using DorreTor.Api;
using DorreTor.Module;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Media.Animation;
using UserControl = System.Windows.Controls.UserControl;
using WebBrowser = System.Windows.Forms.WebBrowser;

namespace DorreTor.OAuth
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : UserControl
    {
        private WebBrowser Web;
        private string mNavigateUrl;
        public LoginWindow(string navigate)
        {
            InitializeComponent();
            mNavigateUrl = navigate;
        }

        private void Web_DocumentTitleChanged(object sender, EventArgs e)
        {
            // Falls back to the app title when the document has none.
            WindowTitle.Text = Web.DocumentTitle ?? "彩屏助手";
        }

        private void Web_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // Cancels only navigations to the exact placeholder javascript:void(0); (in any letter
            // case), so such links do nothing.
            e.Cancel = string.Compare(e.Url.OriginalString, "javascript:void(0);", true) == 0;
        }

        /// <summary>
        /// With no url given, signed-in users see the account page and everyone else sees the login
        /// page. For a signed-in user the lwc cookie is also written to the WinINet cookie store
        /// that the embedded browser reads, so the page opens in the same session.
        /// </summary>
        private string GetUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                if (Auth.Current.Available)
                {
                    url = App.CurrentApp.Api.user.account;
                }
                else
                {
                    url = App.CurrentApp.Api.user.login;
                }
            }

            if (Auth.Current.Available)
            {
                ScriptNotify.InternetSetCookie(Http.Host.AbsoluteUri, null, string.Format("lwc={0}", Auth.Current.Cookie, "wallpaper-vendor.example"));
            }

            return url;
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            App.Root.PopupCancel(this);
        }

        private void Refresh(object sender, RoutedEventArgs e)
        {
            Web.Refresh(WebBrowserRefreshOption.Completely);
        }

        /// <summary>
        /// The native browser is built here, after the animation ends, and is pointed at the url
        /// chosen by GetUrl.
        /// </summary>
        private void Storyboard_Completed_1(object sender, EventArgs e)
        {
            WindowsFormsHost host = new WindowsFormsHost();
            Web = new WebBrowser();
            host.Child = Web;
            WebRoot.Children.Add(host);
            Web.Navigating += Web_Navigating;
            Web.DocumentTitleChanged += Web_DocumentTitleChanged;
            Web.IsWebBrowserContextMenuEnabled = false;
            Web.ScriptErrorsSuppressed = true;
            Web.ObjectForScripting = new ScriptNotify(Web, this);
            Web.Navigate(new Uri(GetUrl(mNavigateUrl)));
        }
    }
}
