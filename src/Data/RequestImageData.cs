/*
 * Holds a paged list of image entries that Request loads page by page from stored links, with no
 * tops entry and no stored post endpoint. Send posts text to the help endpoint in the app's api
 * settings. When the state is positive, it empties the list and reloads from the first page given
 * there. While Busy is set, further calls are dropped.
 */
using System.Collections.ObjectModel;
using DorreTor.Api;
using DorreTor.Module;
using ScrollViewerMonitor;

namespace DorreTor.Data
{
    public class RequestImageData : NotifyBaseClass
    {
        public ObservableCollection<ApiRequestImage> Data { get; set; }
        public DelegateCommand ScrollCommand { get; set; }
        public string nextUrl = string.Empty;

        public RequestImageData()
        {
            Data = new ObservableCollection<ApiRequestImage>();
            
            ScrollCommand = new DelegateCommand(obj => { Request(); });
        }


        public void Send(string content)
        {
            if (Busy) return;
            var host = App.CurrentApp.Api.more.imagehelp;
            if (string.IsNullOrEmpty(host)) return;
            Busy = true;
            System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string,string>();
            dictionary["content"] = content;
            Http.Post(host, dictionary,
                html =>
                {
                    ApiResult result = JsonParser.Parse<ApiResult>(html);
                    // Cleared before the reload, which Busy would turn away.
                    Busy = false;
                    // Here success is a state above zero, where the chat list tests for zero.
                    if (result != null && result.state>0)
                    {
                        Data.Clear();
                        // Without the imagehelp settings, the list stays empty after a successful
                        // send.
                        if (App.CurrentApp.Api.imagehelp != null)
                        {
                            Request(App.CurrentApp.Api.imagehelp.api);
                        }
                    }
                });

        }


        public void Request(string url = null)
        {
            if (Busy) return;
            // A null url continues from the stored link; any other value, including an empty one,
            // replaces it.
            nextUrl = url ?? nextUrl;
            if (string.IsNullOrEmpty(nextUrl)) return;
            Busy = true;
            JsonParser.ParseUrl<ApiRequestImages>(
                nextUrl,
                images =>
                {
                    if (images != null)
                    {

                        if (images.data != null)
                        {
                            foreach (var item in images.data)
                            {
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
