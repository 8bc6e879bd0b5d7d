/*
 * Object handed to the embedded browser's page script through ObjectForScripting, which is why it
 * is COM-visible. The page calls these methods to show dialogs and toasts, report login results to
 * Auth and close the popup. It can also have the app perform HTTP requests, whose response text is
 * passed back to a named script function. The page can also query client details such as the
 * screen size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using DorreTor.Module;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
using WebBrowser = System.Windows.Forms.WebBrowser;

namespace DorreTor.OAuth
{
    [ComVisibleAttribute(true)]
    public class ScriptNotify
    {
        /// <summary>
        /// WinINet call that sets a cookie in the store the WebBrowser control uses; LoginWindow
        /// calls it before navigating.
        /// </summary>
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool InternetSetCookie(String url, String name, String data);
                     
        public WebBrowser mWeb;
        public UserControl mWindow;

        public ScriptNotify(WebBrowser web, UserControl window)
        {
            mWeb = web;
            mWindow = window;
        }

        public bool confirm(string message)
        {
            return MessageBox.Show(message, "彩屏助手", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }

        public void alert(string message)
        {
            MessageBox.Show(message, "彩屏助手");
        }

        public void back()
        {
            App.Root.PopupCancel(mWindow);
        }

        public void login_succeeded(string json, bool isback)
        {
            // The page's JSON goes through Auth.update, so a user_id of -1 from the page signs the
            // user out; isback decides whether the popup closes.
            Auth.Current.update(json);
            if (isback)
            {
                App.Root.PopupCancel(mWindow);
            }
        }

        public void login_failed()
        {
            App.Root.PopupCancel(mWindow);
        }

        public void toast(string message)
        {
            Toast.Show("彩屏助手", message);
        }

        public void http_get(string url, string action)
        {
            // The response text becomes the single argument of the script function named by
            // action. Failures such as a missing function or an unloaded document are swallowed.
            Http.GetAsync(url, (string html) =>
            {
                try
                {
                    mWeb.Document.InvokeScript(action, new object[] { html });
                }
                catch { }
            });
        }

        public void http_post(string url, string data, string action)
        {
            Http.Post(url, data, (string html) =>
            {
                try
                {
                    mWeb.Document.InvokeScript(action, new object[] { html });
                }
                catch { }
            });
        }

        public void remove_all_cookie()
        {
            
        }

        public int get_version()
        {
            return 33;
        }

        public string get_channel()
        {
            return Common.GetChannel();
        }

        public class ScreenSize
        {
            public ScreenSize(double w,double h)
            {
                this.width = (int)w;
                this.height = (int)h;
            }

            public int width { get; set; }
            public int height { get; set; }
        }

        /// <summary>
        /// ScreenSize truncates the sizes to whole pixels, so 1366.7 becomes 1366, and they are
        /// returned as JSON with width and height.
        /// </summary>
        public string get_resolution()
        {
            var size = Common.GetDisplaySize();

            var obj = new ScreenSize(size.Width, size.Height);
            return JsonParser.Encode<ScreenSize>(obj);
        }

        public string get_client_id()
        {
            return "1004";
        }
    }
}
