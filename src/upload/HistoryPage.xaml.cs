/*
 * Shows the user's artist history, fetched as JSON, and lets them open, inspect or delete entries.
 * Load fills the bound Data collection from the artist_history URL. Refresh reloads only when the
 * static IsRequestRefresh flag is set, and Load clears that flag when its response arrives. A
 * shared busy flag stops Load and item opening from overlapping: each sets it before its request
 * and clears it in the callback.
 */
using DorreTor.Api;
using DorreTor.Module;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace DorreTor.upload
{
    public partial class HistoryPage : CustomPage
    {
        /// <summary>
        /// Static, so code outside this page can request a reload, which happens only when
        /// Refresh() is called.
        /// </summary>
        public static bool IsRequestRefresh { get; set; }
        bool busy = false;
        public ObservableCollection<ApiArtist> Data { get; set; }
        public HistoryPage()
        {
            InitializeComponent();
            Data = new ObservableCollection<ApiArtist>();
            DataContext = this;
            Loaded += HistoryPage_Loaded;
        }

        private void HistoryPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes the automatic load run only on the first Loaded event.
            Loaded -= HistoryPage_Loaded;
            Load();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            if (listBox.SelectedIndex == -1)
            {
                return;
            }
            ApiArtist artist = listBox.SelectedItem as ApiArtist;
            // Clearing the selection lets the same row be clicked again; the SelectionChanged
            // raised by this hits the -1 return above.
            listBox.SelectedIndex = -1;
            if (string.IsNullOrEmpty(artist.number))
            {
                return;
            }
            if (busy)
            {
                return;
            }
            try
            {
                // The trimmed, URL-escaped number replaces {id} in the number_download template.
                string url = App.CurrentApp.Api.more.number_download.Replace("{id}", Uri.EscapeDataString(artist.number.Trim()));
                busy = true;
                JsonParser.ParseUrl<ApiList>(url, (ApiList result) =>
                {
                    try
                    {
                        if (result != null && result.type != null)
                        {
                            if (result.type.Equals("list"))
                            {
                                // A "list" response opens Specials on the same URL, not on the
                                // parsed data.
                                App.NavigationWindow.Navigate(new Specials(url, null));
                            }
                            else
                            {
                                // Any other type opens Detail with the whole data list and its
                                // first element.
                                App.NavigationWindow.Navigate(new Detail(result.data, result.data[0]));
                            }
                        }
                    }
                    catch { }
                    busy = false;
                });
            }
            catch { }
        }
        private void DeleteArtist(object sender, RoutedEventArgs e)
        {
            ApiArtist artist = (sender as Button).Tag as ApiArtist;
            Http.Post(artist.delete, string.Format("group_id={0}", artist.group_id), (string html) =>
            {
                // The row is removed when the post callback runs; the returned html is not
                // inspected.
                Data.Remove(artist);
            });
        }
        public void Refresh()
        {
            if (IsRequestRefresh)
            {
                Load();
            }
        }
        private void Refresh(object sender, RoutedEventArgs e)
        {
            Load();
        }
        private void Load()
        {
            if (busy)
            {
                return;
            }
            busy = true;
            JsonParser.ParseUrl<List<ApiArtist>>(App.CurrentApp.Api.more.artist_history, (List<ApiArtist> list) =>
            {
                if (list != null)
                {
                    // A null list keeps the existing rows; only a non-null result replaces them.
                    Data.Clear();
                    foreach (ApiArtist item in list)
                    {
                        Data.Add(item);
                    }
                }
                IsRequestRefresh = false;
                busy = false;
            });
        }

        private void ShowArtist(object sender, RoutedEventArgs e)
        {
            ApiArtist artist = (sender as Button).Tag as ApiArtist;
            MessageBox.Show(artist.details);
        }
    }
}
