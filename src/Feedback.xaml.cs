/*
 * Sends user feedback from a page. btnSend_Click checks for text and a pending send, builds a
 * form-encoded body with the device UUID, version, content and contact, and posts it to the
 * feedback URL from App.CurrentApp.Api. client_UploadStringCompleted handles the reply, goes back
 * on success and clears the pending flag either way.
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
    public partial class Feedback : CustomPage
    {
        /// <summary>
        /// Blocks a second send while one is pending. It is set before posting and cleared in the
        /// reply handler, or at once when building or posting the request throws.
        /// </summary>
        private bool feedbacking = false;

        public Feedback()
        {
            InitializeComponent();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            txContent.Text = "";
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            // Only an empty box is refused; text made only of spaces passes and is sent.
            if (!string.IsNullOrEmpty(txContent.Text))
            {
                if (feedbacking)
                {
                    MessageBox.Show("信息发送中，请稍候...");
                }
                else
                {
                    feedbacking = true;

                    try
                    {
                        // The body is built by hand, so the two user fields go through
                        // Uri.EscapeDataString; an & or = typed by the user would otherwise split
                        // the form into extra fields.
                        string post = "uuid=" + Common.GetUUID();
                        post += "&version=" + App.version;
                        post += "&client_id=1004";
                        post += "&content=" + Uri.EscapeDataString(txContent.Text);
                        post += "&contact=" + Uri.EscapeDataString(txContact.Text);
                        Http.Post(App.CurrentApp.Api.more.feedback, post, client_UploadStringCompleted);
                    }
                    catch
                    {
                        feedbacking = false;
                        MessageBox.Show("发送失败，请稍后重试.");
                    }
                }
            }
            else
            {
                MessageBox.Show("请输入信息。");
                txContent.Focus();
            }
        }

        private void client_UploadStringCompleted(string html)
        {
            ApiResult result = JsonParser.Parse<ApiResult>(html);
            // Success needs a reply that parses to a result with state 0. Anything else, including
            // a reply that parses to null, counts as failure and leaves the typed text in place.
            if (result != null && result.state == 0)
            {
                txContent.Text = "";
                MessageBox.Show("谢谢.");
                NavigationService.GoBack();
            }
            else
            {
                MessageBox.Show("发送失败，请稍后重试.");
            }

            feedbacking = false;
        }
    }
}
