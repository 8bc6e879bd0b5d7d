/*
 * Lets the user see and add tags for one ApiItem. When the control loads, TagingData.Request makes
 * sure the item has its user data, fetching item.detail first if needed, and then loads tag lists
 * from item.user.addtag. The reply's image list fills Tagings and its user list fills Tageds.
 * Picking a tag in a list copies its name into the text box. TagingClick posts the typed word to
 * the same addtag URL and, on a parseable reply, puts it at the front of Tagings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DorreTor.Api;
using DorreTor.Data;
using DorreTor.OAuth;
using DorreTor.Module;
using System.Collections.ObjectModel;

namespace DorreTor
{
    public partial class DetailTaging : UserControl
    {
        public ApiItem mItem;

        public TagingData Data { get; set; }

        public DetailTaging(ApiItem item)
        {
            InitializeComponent();
            this.mItem = item;

            Data = new TagingData();
            this.DataContext = Data;
            Loaded += DetailTaging_Loaded;
        }

        void DetailTaging_Loaded(object sender, RoutedEventArgs e)
        {
            Data.Request(mItem);
        }

        private void TagingClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Surrounding spaces are trimmed, and an empty or all-space word sends nothing.
                string word = tbWord.Text.Trim();
                if (string.IsNullOrEmpty(word))
                {
                    return;
                }

                Dictionary<string, string> NameValues = new Dictionary<string, string>();
                NameValues["user_id"] = Auth.Current.oAuth.user_id.ToString();
                NameValues["group_id"] = mItem.group_id.ToString();
                NameValues["word"] = word;

                // mItem.user is filled by the detail request in TagingData.Request; if the word is
                // sent before that reply arrives, reading addtag throws and the catch shows the
                // failure message.
                Http.Post(mItem.user.addtag, NameValues, (html) =>
                {
                    ApiResult r = JsonParser.Parse<ApiResult>(html);
                    if (r != null)
                    {
                        ApiTag tag = new ApiTag();
                        tag.name = word;
                        // Index 0 puts the new tag first, and a reply that fails to parse adds
                        // nothing.
                        Data.Tagings.Insert(0, tag);
                    }
                });
            }
            catch
            {
                MessageBox.Show("发送失败，请稍后重试.");
            }
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            App.Root.PopupCancel(this);
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox list = sender as ListBox;
            if (list.SelectedIndex == -1)
            {
                return;
            }
            ApiTag tag = list.SelectedValue as ApiTag;
            // Picking a tag only fills the text box; sending it still goes through TagingClick.
            tbWord.Text = tag.name;
            list.SelectedIndex = -1;
        }
    }

    public class TagingData
    {
        public ObservableCollection<ApiTag> Tagings { get; set; }
        public ObservableCollection<ApiTag> Tageds { get; set; }
        public TagingData()
        {
            Tagings = new ObservableCollection<ApiTag>();
            Tageds = new ObservableCollection<ApiTag>();
        }

        public void RequestTags(ApiItem item)
        {
            // Both lists are only appended to, and a missing image or user array in the reply is
            // skipped.
            Http.GetAsync(item.user.addtag, (html) =>
            {
                ApiTaging r = JsonParser.Parse<ApiTaging>(html);
                if (r != null)
                {
                    if (r.image != null)
                    {
                        foreach (ApiTag tag in r.image)
                        {
                            Tagings.Add(tag);
                        }
                    }

                    if (r.user != null)
                    {
                        foreach (ApiTag tag in r.user)
                        {
                            Tageds.Add(tag);
                        }
                    }
                }
            });
        }

        public void Request(ApiItem item)
        {
            if (item.user == null)
            {
                // Without item.user there is no addtag URL, so the detail is fetched first and
                // copied onto the item itself. RequestTags then runs inside the callback, and the
                // return keeps it from running before the detail arrives.
                Http.GetAsync(item.detail, (html) =>
                {
                    ApiDetail d = JsonParser.Parse<ApiDetail>(html);
                    if (d != null)
                    {
                        item.user = d.user;
                        item.group_id = d.group_id;
                        item.share = d.share;

                        RequestTags(item);
                    }
                });
                return;
            }

            RequestTags(item);
        }
    }
}
