using System.Collections.ObjectModel;
using DorreTor.Module;

namespace DorreTor.Data
{
    /// <summary>
    /// The download queue while the Downloader page is shown: filled from HttpDownloader.Current
    /// on Load and kept in step through QueueChanged until Unload.
    /// </summary>
    public class DownloaderData : NotifyBaseClass
    {
        public ObservableCollection<HttpOperation> Data { get; private set; }

        public DownloaderData()
        {
            this.Data = new ObservableCollection<HttpOperation>();
        }

        public void Load()
        {
            this.Data.Clear();
            foreach (var op in HttpDownloader.Current.Queue)
            {
                this.Data.Add(op);
            }
            HttpDownloader.Current.QueueChanged += this.QueueChanged;
        }

        public void Unload()
        {
            HttpDownloader.Current.QueueChanged -= this.QueueChanged;
            this.Data.Clear();
        }

        private void QueueChanged(object sender, HttpDownloader.CEventArgs e)
        {
            if (e.IsAdd)
            {
                this.Data.Add(e.Operation);
            }
            else if (e.IsRemove)
            {
                this.Data.Remove(e.Operation);
            }
        }
    }
}
