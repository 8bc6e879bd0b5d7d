/*
 * Holds a paged list of image entries for one thread, along with the actions that post to it.
 * Request fetches the page at nextUrl and appends its items. It also takes the post endpoint from
 * the response and stores the following page's link, so each ScrollCommand call continues from
 * there. Up and Send post to that endpoint, so they do nothing until a Request has returned an api
 * value. While Busy is set, any further call returns at once and is dropped.
 */
using System.Collections.ObjectModel;
using System.Windows;
using DorreTor.Api;
using DorreTor.Module;
using ScrollViewerMonitor;

namespace DorreTor.Data
{
    public class RequestImageChatData:NotifyBaseClass
    {
        public ObservableCollection<ApiRequestImage> Data { get; set; }
        public DelegateCommand ScrollCommand { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// Link of the page to fetch next. Once the last page has loaded it is null or empty, and
        /// further scroll requests then return without doing anything.
        /// </summary>
        public string nextUrl = string.Empty;
        public string postUrl = string.Empty;
        public RequestImageChatData()
        {
            Data = new ObservableCollection<ApiRequestImage>();
            
            ScrollCommand = new DelegateCommand(obj => { Request(); });
        }

        public void Up()
        {
            if (Busy) return;
            if (string.IsNullOrEmpty(postUrl)) return;
            Busy = true;
            Http.Post(postUrl, "top=1", html =>
                                        {
                                            ApiResult result = JsonParser.Parse<ApiResult>(html);
                                            // Success is a state of zero; a null parse result
                                            // counts as a failure.
                                            if (result != null && result.state ==0)
                                            {
                                                Toast.Show("成功");
                                            }
                                            else
                                            {
                                                Toast.Show("失败");

                                            }
                                            Busy = false;
                                        });

        }

        public void Send(string content)
        {
            if (Busy) return;
            if (string.IsNullOrEmpty(postUrl)) return;
            Busy = true;
            System.Collections.Generic.Dictionary<string,string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
            dictionary["content"] = content;
            Http.Post(postUrl, dictionary,
                html =>
                {
                    ApiResult result = JsonParser.Parse<ApiResult>(html);
                    // Cleared before the reload, which Busy would turn away.
                    Busy = false;
                    if (result != null && result.state==0)
                    {
                        Reset();
                    }
                });

        }
        /// <summary>
        /// Empties the list and loads again from Url, the thread's first page, not from the stored
        /// next link; while a call is under way it does nothing, as Request would.
        /// </summary>
        public void Reset()
        {
            if (Busy) return;
            Data.Clear();
            Request(Url);

        }

        public void Request(string url = null)
        {
            if (Busy) return;
            // A null url continues from the stored link; any other value, including an empty one,
            // replaces it.
            nextUrl = url ?? nextUrl;
            if (string.IsNullOrEmpty(nextUrl)) return;
            Busy = true;
            JsonParser.ParseUrl<ApiRequestImageChat>(
                nextUrl,
                images =>
                {
                    if (images != null)
                    {
                        postUrl = images.api ?? postUrl;
                        if (images.data != null)
                        {
                            int index = Data.Count;

                            foreach (var item in images.data)
                            {
                                // Inserts one entry carrying only tops between the first and
                                // second items of the whole list; index counts the list length
                                // before each item and ignores the inserted entry. From an empty
                                // list, items A and B give A, tops, B. A later page starts at a
                                // count of two or more and adds none, unless the first page held
                                // only one item.
                                if (index++ == 1 && images.tops != null)
                                {
                                    Data.Add(new ApiRequestImage(){tops = images.tops});
                                }
                                Data.Add(item);
                            }
                        }

                        nextUrl = null;
                        if (images.link != null)
                        {
                            nextUrl = images.link.next;
                        }

                    }
                    Busy = false;
                });
        }
    }
}
