/*
 * Popup that looks up an entered number. The trimmed, URL-escaped text is put into the API's
 * number_download template and the JSON response is parsed as ApiList. A "list" type opens
 * Specials; any other type opens Detail on the first entry, and then the popup closes. An invalid
 * response shows a message and focuses the text box again.
 */
using DorreTor.Api;
using DorreTor.Module;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorreTor
{
    /// <summary>
    /// SearchControl.xaml 的交互逻辑
    /// </summary>
    public partial class SearchControl : UserControl
    {
        public SearchControl()
        {
            InitializeComponent();

            ring.Visibility = Visibility.Collapsed;
            this.Loaded += SearchControl_Loaded;
        }

        private void SearchControl_Loaded(object sender, RoutedEventArgs e)
        {
            SearchKey.Focus();
        }

        /// <summary>
        /// The flag is set before the request and cleared in its callback, so the button and the
        /// Return key cannot start a second lookup meanwhile.
        /// </summary>
        bool busy = false;
        private void Search(object sender, RoutedEventArgs e)
        {
            if (busy)
            {
                return;
            }

            busy = true;
            ring.Visibility = Visibility.Visible;

            // For example, the text " 12 " becomes "12" and replaces {id} in the template.
            string url = App.CurrentApp.Api.more.number_download.Replace("{id}", Uri.EscapeDataString(SearchKey.Text.Trim()));
            DorreTor.Module.JsonParser.ParseUrl<ApiList>(url, delegate(ApiList result)
            {
                if (result != null && result.type != null)
                {
                    if (result.type.Equals("list"))
                    {
                        // Specials gets the same URL, not the parsed result.
                        App.NavigationWindow.Navigate(new Specials(url));
                    }
                    else
                    {
                        // Detail gets the whole data list with its first entry as the selected
                        // item.
                        App.NavigationWindow.Navigate(new Detail(result.data, result.data[0]));
                    }

                    App.Root.PopupCancel(this);
                }
                else
                {
                    txResult.Text = string.Format("{0}不是一个有效的编号。", SearchKey.Text.Trim());
                    SearchKey.Focus();
                }

                busy = false;
                ring.Visibility = Visibility.Collapsed;
            });
        }

        private void SearchKey_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The Return key runs the same path as the button; Search does not read its
                // arguments, so null is passed.
                Search(null, null);
            }
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            App.Root.PopupCancel(this);
        }
    }
}
