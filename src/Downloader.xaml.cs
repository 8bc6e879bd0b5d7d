/*
 * Lists the download queue of HttpDownloader.Current through a DownloaderData context. Loaded
 * calls Data.Load and Unloaded calls Data.Unload, so the data's work is tied to the page being
 * shown. Each row's cancel button passes its HttpOperation to the downloader.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Runtime.Serialization.Json;

using DorreTor.Module;
using DorreTor.Api;
using Microsoft.Win32;
using DorreTor.Data;

namespace DorreTor
{
    public partial class Downloader : CustomPage
    {
        private DownloaderData Data { get; set; }

        public Downloader()
        {
            InitializeComponent();
            Data = new DownloaderData();
            this.DataContext = Data;
            Loaded += Downloader_Loaded;
            Unloaded += Downloader_Unloaded;
        }

        void Downloader_Unloaded(object sender, RoutedEventArgs e)
        {
            Data.Unload();
        }

        void Downloader_Loaded(object sender, RoutedEventArgs e)
        {
            Data.Load();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            // The row's button carries its operation; the queue's Remove event drops the row.
            HttpDownloader.Current.Cancel((HttpOperation)((FrameworkElement)sender).Tag);
        }
    }
}
