/*
 * Queues file downloads keyed by address and turns each finished one into a file on disk.
 * HttpDownloader.Create builds an HttpOperation, hooks its Complate event and starts it. The
 * operation downloads with WebClient into a fresh temp file; then, on a pool thread, it copies or
 * converts that file to its target, deletes the temp file and raises Complate on the application
 * dispatcher. The handler removes the operation from the shared dictionary and raises
 * QueueChanged. Save cancels the pending operations and persists them through Settings, and Load
 * restores them and starts each one again.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.ComponentModel;
using System.Windows.Threading;
using System.Threading;
using System.Linq;
using System.Windows;

namespace DorreTor.Module
{
    /// <summary>
    /// Only the DataMember members are stored: target, address, thumb and type. The temp path,
    /// client, progress and event handlers are not, which is why Load hooks Complate and calls
    /// Start itself.
    /// </summary>
    [DataContract]
    public class HttpOperation : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised once for each successful download, on the dispatcher thread, after the temp file
        /// has been moved or converted and then deleted. It is never raised for a cancelled or
        /// failed download.
        /// </summary>
        public event EventHandler<EventArgs> Complate;

        [DataMember]
        public string Taget { get; set; }

        [DataMember]
        public Uri Uri { get; set; }

        [DataMember]
        public string Thumb { get; set; }
        
        [DataMember]
        public HttpOperationType HttpType;
        public enum HttpOperationType
        {
            File,
            Wallpaper
        }

        public HttpOperation(Uri uri, string file, HttpOperationType type = HttpOperationType.File)
        {
            Uri = uri;
            Taget = file;
            HttpType = type;
        }

        /// <summary>
        /// Each call starts over from zero: it clears Failed, picks a new GUID-named temp file in
        /// Folder.TempFolder and creates a new WebClient. A restart from Create or Load therefore
        /// does not resume an earlier partial file.
        /// </summary>
        public void Start()
        {
            Failed = false;
            mTemp = Path.Combine(Folder.TempFolder, Guid.NewGuid().ToString());
            mClient = new WebClient();
            mClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
            mClient.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);
            mClient.DownloadFileAsync(Uri, mTemp);
        }

        public void Cancel()
        {
            mClient.CancelAsync();
        }

        private string mTemp;
        private WebClient mClient;

        /// <summary>
        /// The last download ended in an error; Create starts such an operation again.
        /// </summary>
        public bool Failed { get; private set; }

        void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled)
                return;

            // A failed download also raises no Complate and stays queued until Create asks for its
            // address again. Its temp file is not deleted here.
            Failed = e.Error != null;
            if (e.Error == null)
            {
                // Copying or converting and deleting run on the thread pool. Complate is then
                // marshalled with Dispatcher.Invoke, so its handlers, which edit the downloader's
                // dictionary and raise QueueChanged, run on the application's UI thread.
                ThreadPool.QueueUserWorkItem(delegate(object param)
                {
                    switch (HttpType)
                    {
                        case HttpOperationType.File:
                            // Overwrite: a throw here on the pool thread would end the process.
                            File.Copy(mTemp, Taget, true);
                            break;
                        case HttpOperationType.Wallpaper:
                            // Wallpaper targets are written by Common.ConvertImageToJpeg from the
                            // downloaded temp file rather than by a byte copy.
                            Common.ConvertImageToJpeg(mTemp, Taget);
                            break;
                        default:
                            break;
                    }

                    File.Delete(mTemp);

                    if (Complate != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(
                            delegate()
                            {
                                Complate(this, EventArgs.Empty);
                            }
                       ));
                    }
                });
            }
        }

        /// <summary>
        /// Time of the last Progress update, in DateTime.Now ticks of 100 nanoseconds.
        /// </summary>
        private long ticks = 0;
        void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            long cur = DateTime.Now.Ticks;
            // At most one update a second. The first update always passes because ticks starts at 0.
            if (cur - ticks > TimeSpan.TicksPerSecond)
            {
                ticks = cur;
                // Example: with ticks at 50,000,000, a report at 55,000,000 is dropped because the
                // gap is under TicksPerSecond (10,000,000), while one at 60,000,001 is kept.
                // Dropped reports are not replayed later.
                this.Progress = e.ProgressPercentage;
            }
        }

        private int mProgress = 0;

        public int Progress
        {
            set
            {
                mProgress = value;
                NotifyPropertyChanged("Progress");
            }
            get
            {
                return mProgress;
            }
        }

        /// <summary>
        /// The file-name part of Taget, e.g. a target of C:\d\a.jpg gives a.jpg.
        /// </summary>
        public string Title
        {
            get
            {
                return new FileInfo(Taget).Name;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class HttpDownloader
    {
        public static HttpDownloader Current 
        {
            get
            {
                if (mHttp == null)
                    mHttp = new HttpDownloader();
                return mHttp;
            }
        }

        private static HttpDownloader mHttp = null;
        /// <summary>
        /// Pending operations keyed by Uri, so there is at most one operation per address. An entry
        /// leaves only through op_Complate (a success or Cancel), Save or Load, so failed downloads
        /// stay in it.
        /// </summary>
        private Dictionary<Uri, HttpOperation> mQueue;
        private HttpDownloader()
        {
            mQueue = new Dictionary<Uri, HttpOperation>();
        }


        /// <summary>
        /// 添加下载任务
        /// </summary>
        /// <param name="uri">地址</param>
        /// <param name="file">目标文件</param>
        public HttpOperation Create(Uri uri, string file, HttpOperation.HttpOperationType type = HttpOperation.HttpOperationType.File)
        {
            // For a Uri that is already queued, the existing operation is returned, started again if
            // it failed. The file and type passed in this call are ignored.
            if (!mQueue.ContainsKey(uri))
            {
                // The operation is started before it is stored and before QueueChanged reports it
                // with Mode.Add.
                HttpOperation op = new HttpOperation(uri, file, type);
                op.Complate += new EventHandler<EventArgs>(op_Complate);
                op.Start();
                mQueue[uri] = op;


                if (QueueChanged != null)
                {
                    QueueChanged(this, new CEventArgs(op, CEventArgs.Mode.Add));
                }
            }
            else if (mQueue[uri].Failed)
            {
                mQueue[uri].Start();
            }
            return mQueue[uri];
        }

        /// <summary>
        /// Shared removal path for a finished download and for Cancel. It drops the entry by the
        /// operation's Uri and reports it with Mode.Remove.
        /// </summary>
        void op_Complate(object sender, EventArgs e)
        {
            HttpOperation op = sender as HttpOperation;
            mQueue.Remove(op.Uri);

            if (QueueChanged != null)
            {
                QueueChanged(this, new CEventArgs(op, CEventArgs.Mode.Remove));
            }
        }

        /// <summary>
        /// HttpDownloader produces only Add and Remove; it never passes None.
        /// </summary>
        public class CEventArgs : EventArgs
        {
            public enum Mode
            {
                None,
                Add,
                Remove
            }

            public CEventArgs(HttpOperation op, Mode m)
            {
                mOp = op;
                mMode = m;
            }

            public bool IsAdd
            {
                get
                {
                    return mMode == Mode.Add;
                }
            }

            public bool IsRemove
            {
                get
                {
                    return mMode == Mode.Remove;
                }
            }

            public HttpOperation Operation
            {
                get
                {
                    return mOp;
                }
            }

            private HttpOperation mOp;
            private Mode mMode;
        }

        public event EventHandler<CEventArgs> QueueChanged;

        /// <summary>
        /// Returns a new list on each read, independent of the dictionary; Save persists this
        /// snapshot.
        /// </summary>
        public IList<HttpOperation> Queue
        {
            get
            {
                return mQueue.Values.ToList();
            }
        }

        /// <summary>
        /// Stops the operation and takes it out of the queue, so Save does not keep it either.
        /// </summary>
        public void Cancel(HttpOperation op)
        {
            op.Cancel();
            op_Complate(op, EventArgs.Empty);
        }

        /// <summary>
        /// True while any operation is held, including failed ones that wait for Create to restart
        /// them.
        /// </summary>
        public bool IsTasking
        {
            get
            {
                return mQueue.Count > 0;
            }
        }

        /// <summary>
        /// The completion handlers of cancelled operations return early, so nothing is removed
        /// twice. The list written under CONFIG_QUEUE is taken before the dictionary is cleared.
        /// </summary>
        public void Save()
        {
            foreach (Uri uri in mQueue.Keys)
            {
                mQueue[uri].Cancel();
            }
            Settings.Set(CONFIG_QUEUE, Queue);
            mQueue.Clear();
        }

        /// <summary>
        /// Running operations are cancelled and dropped. Each saved operation is then restarted
        /// from the beginning with Complate hooked again. No QueueChanged Add is raised for them.
        /// </summary>
        public void Load()
        {
            foreach (Uri uri in mQueue.Keys)
            {
                mQueue[uri].Cancel();
            }
            mQueue.Clear();

            HttpOperation[] array = Settings.Get<HttpOperation[]>(CONFIG_QUEUE, null);
            if (array != null && array.Length > 0)
            {
                foreach (var op in array)
                {
                    op.Complate += new EventHandler<EventArgs>(op_Complate);
                    op.Start();
                    mQueue[op.Uri] = op;
                }
            }

            // The saved entry is cleared after loading, so a second Load with no Save in between
            // starts nothing.
            Settings.Clear(CONFIG_QUEUE);
        }
        
        private const string CONFIG_QUEUE = "downloader.queue";
    }
}
