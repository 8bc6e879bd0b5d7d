/*
 * Wraps HTTP access for the app. Http builds requests that share one User-Agent and a revalidating
 * cache policy, attaches cookies from Auth.Current, and offers blocking and BackgroundWorker-based
 * GET and form POST helpers plus a multipart upload. Form POSTs aimed at the configured server
 * domain or its subdomains are signed first, which adds a sig field to the caller's dictionary.
 * Most failures are swallowed: blocking calls return an empty string, asynchronous calls call back
 * with an empty string, and the body of an error response is returned like a normal one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Text;
using DorreTor.OAuth;
using System.Security.Cryptography;
using System.Windows;

namespace DorreTor.Module
{
    /// <summary>
    /// 需要Cookie的客户下载等使用
    /// </summary>
    public class WebClientWithCookie : WebClient 
    {
        /// <summary>
        /// Each request made through this client gets a cookie container from Auth.Current for the
        /// exact address being requested, so cookies follow the URL instead of being set once on
        /// the client.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            HttpWebRequest request = base.GetWebRequest(address) as HttpWebRequest;
            request.CookieContainer = global::DorreTor.OAuth.Auth.Current.GetCookieContainer(address.ToString());
            return request;
        } 
    }

    /// <summary>
    /// 封装的HttpWebRequest方法，执行各种HTTP(GET/POST)方法
    /// </summary>    
    public class Http
    {
        /// <summary>
        /// Revalidate lets a cached copy be used only after the server confirms it is current; Get,
        /// PostSync and Post all share this one policy object.
        /// </summary>
        static RequestCachePolicy CachePolicy = new RequestCachePolicy(RequestCacheLevel.Revalidate);

        /// <summary>
        /// Holds the scheme plus the last two labels of the configured ServerUrl host; it decides
        /// which URLs get signed.
        /// </summary>
        public static Uri Host {get;set;}

        static string UserAgent { get; set; }

        /// <summary>
        /// Runs once before Http is first used and reads ServerUrl from app settings, so a missing
        /// or malformed value makes the type initializer throw and leaves every Http member
        /// unusable.
        /// </summary>
        static Http()
        {
            var uri = new Uri(System.Configuration.ConfigurationManager.AppSettings["ServerUrl"]);
            var parts = uri.Host.Split('.').ToArray();
            var host = string.Join(".", parts.Skip(parts.Length - 2).ToArray());

            Host = new Uri(uri.Scheme + "://" + host);

            CachePolicy = new RequestCachePolicy(RequestCacheLevel.Revalidate);

            Size size = Common.GetDisplaySize();
            // For example, "DorreTorHD/1004/<App.version>/1920*1080" on a 1920×1080 display.
            UserAgent = string.Format("DorreTorHD/{0}/{1}/{2}*{3}", "1004",App.version, size.Width, size.Height);
        }

        /// <summary>
        /// Every HttpWebRequest helper here starts from this method so that all requests share the
        /// same User-Agent; callers set cookies, method and cache policy themselves.
        /// </summary>
        public static HttpWebRequest Create(string url)
        {
            HttpWebRequest result = WebRequest.Create(url) as HttpWebRequest;
            result.UserAgent = UserAgent;

            return result;
        }

        /// <summary>
        /// Defaults to a cookie-aware client, as used by Global.Download; passing false gives a
        /// plain WebClient that still sends the shared User-Agent.
        /// </summary>
        public static WebClient Create(bool withcookie=true)
        {
            WebClient result = null;
            if(withcookie)
            {
                result = new WebClientWithCookie();
            }
            else
            {
                result = new WebClient();
            }

            result.Headers[HttpRequestHeader.UserAgent] = UserAgent;

            return result;
        }

        /// <summary>
        /// Sends values as multipart/form-data in one POST on a cookie client. String values become
        /// text fields and FileInfo values become file parts read fully into memory first; values
        /// of any other type are left out. complete receives the response decoded as UTF-8, or null
        /// on any error, and progress receives a value from 0 to 100.
        /// </summary>
        public static void PostAsync(string url
            , Dictionary<string,object> values
            , Action<string> complete
            , Action<int> progress = null)
        {
            // The tick count written in hex makes the boundary differ on each call, which lowers
            // the chance that it appears inside file data.
            string boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
            WebClient client = Http.Create(true);
            client.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;
            client.UploadProgressChanged += new UploadProgressChangedEventHandler((s, e) =>
            {
                int p = e.ProgressPercentage;

                // WebClient reports an upload in the first half of its percentage range and the
                // response download in the second half. This code stretches 0..50 to 0..95 and
                // squeezes 51..100 into 95..100. For example, 25 gives 47, 50 gives 95, 75 gives
                // 97 (25*5/50 truncates to 2) and 100 gives 100.
                if (p <= 50)
                {
                    p = p * 95 / 50;
                }
                else
                {
                    p = (p - 50) * 5 / 50 + 95;
                }

                if (progress != null)
                {
                    progress(p);
                }
            });

            client.UploadDataCompleted += new UploadDataCompletedEventHandler((s, e) =>
            {
                // Runs when the upload and the response finish; an error of any kind, including an
                // HTTP error status, yields null instead of a body.
                if (e.Error == null)
                {
                    complete(Encoding.UTF8.GetString(e.Result));
                }
                else
                {
                    complete(null);
                }
            });

            //构造数据
            Stream stream = new MemoryStream();
            // Each part opens with CRLF "--boundary"; the body closes with "--boundary--".
            byte[] endBoundary = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");

            // Template for a text field, where {0} is the key and {1} the value; the part is
            // encoded as UTF-8 and carries no per-part Content-Type.
            string textparttem = "\r\n--" + boundary +
                    "\r\nContent-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}";
            // Header of a file part; the filename sent is the full local path of the file, and the
            // file bytes follow directly after the blank line.
            string fileparttem = "\r\n--" + boundary +
                    "\r\nContent-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";
            
            
            foreach (var pair in values)
            {
                if (pair.Value is string)
                {
                    string value = string.Format(textparttem,pair.Key,pair.Value as string);
                    byte[] partbyte = Encoding.UTF8.GetBytes(value);
                    stream.Write(partbyte, 0, partbyte.Length);
                }
                else if (pair.Value is FileInfo)
                {
                    FileInfo fileinfo = pair.Value as FileInfo;

                    string value = string.Format(fileparttem, pair.Key, fileinfo.FullName);
                    byte[] partbyte = Encoding.UTF8.GetBytes(value);
                    stream.Write(partbyte, 0, partbyte.Length);

                    // Copies the file in 1 KB chunks; a missing or locked file throws here, out of
                    // PostAsync, before any request is sent.
                    FileStream fileStream = new FileStream(fileinfo.FullName, FileMode.Open, FileAccess.Read);
                    //写入文件
                    byte[] bytes = new byte[1024];
                    int size = 0;
                    while ((size = fileStream.Read(bytes, 0, bytes.Length)) != 0)
                    {
                        stream.Write(bytes, 0, size);
                    }

                    fileStream.Close();
                }
            }

            // The closing boundary follows all parts; with an empty dictionary the body holds only
            // this terminator.
            stream.Write(endBoundary, 0, endBoundary.Length);

            // Rewinds the stream and copies the whole body into one array, because UploadDataAsync
            // takes a byte array, not a stream.
            stream.Position = 0;
            byte[] tempBuffer = new byte[stream.Length];
            stream.Read(tempBuffer, 0, tempBuffer.Length);
            stream.Close();

            client.UploadDataAsync(new Uri(url), "POST", tempBuffer);
        }

        /// <summary>
        /// Blocking form POST of a body that is already encoded, sent with Auth cookies and gzip
        /// decompression. It returns the response body or the body of an HTTP error response. It
        /// returns an empty string if the URL is invalid, the connection fails or the error carries
        /// no response.
        /// </summary>
        public static string PostSync(string url, string post)
        {
            string result=string.Empty;
            try
            {
                Uri uri = new Uri(url);
                
                HttpWebRequest request = Http.Create(url);
                request.CookieContainer = global::DorreTor.OAuth.Auth.Current.GetCookieContainer(url);
                request.ContentType = "application/x-www-form-urlencoded";
                request.AutomaticDecompression = DecompressionMethods.GZip;
                request.Method = "POST";
                request.CachePolicy = CachePolicy;

                byte[] req = Encoding.UTF8.GetBytes(post);
                request.ContentLength = req.Length;

                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(req, 0, req.Length);
                }

                // A 4xx or 5xx status throws WebException, and its response body is still
                // returned, so the caller receives the server's error body the same way as a
                // success body.
                try
                {
                    using (HttpWebResponse resp = request.GetResponse() as HttpWebResponse)
                    {
                        result = GetString(resp);
                    }
                }
                catch (WebException ex)
                {
                    // When the failure carries no response, ex.Response is null and GetString
                    // throws; the outer catch then leaves the result empty.
                    using (HttpWebResponse resp = ex.Response as HttpWebResponse)
                    {
                        result = GetString(resp);
                    }
                }
            }
            catch
            {
                
            }

            return result;
        }

        /// <summary>
        /// Encodes data as key=value pairs joined by &amp;, escaping values but not keys. When the
        /// URL is on the server domain, the data is signed first, and in that case the caller's
        /// dictionary gains a sig entry.
        /// </summary>
        public static string PostSync(string url, IDictionary<string,string> data)
        {
            try
            {
                Uri uri = new Uri(url);
                // Signing happens only when the URL host is Host.Host or one of its subdomains,
                // such as "api.wallpaper.example" for "wallpaper.example".
                if (uri.Host == Host.Host || uri.Host.EndsWith("." + Host.Host, StringComparison.Ordinal))
                {
                    // Must run before the post string is built, so that the sig field it adds is
                    // sent as well.
                    sigParams(data);
                }

                string post = string.Join("&", (from o in data
                                                select string.Format("{0}={1}"
                                                , o.Key
                                                , Uri.EscapeDataString(o.Value))).ToArray());
            
                return PostSync(url, post);
            }
            catch
            {
                
            }

            return string.Empty;
        }

        /// <summary>
        /// Sends the same request as PostSync but on a BackgroundWorker; action receives the body
        /// or error body, or an empty string if the worker threw. An invalid URL makes new Uri
        /// throw, the exception is swallowed, and action is then never called.
        /// </summary>
        public static void Post(string url, string post, Action<string> action)
        {
            try
            {
                Uri uri = new Uri(url);

                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler((s, e) =>
                {
                    e.Result = string.Empty;

                    HttpWebRequest request = Http.Create(url);
                    request.CookieContainer = global::DorreTor.OAuth.Auth.Current.GetCookieContainer(url);
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.AutomaticDecompression = DecompressionMethods.GZip;
                    request.Method = "POST";
                    request.CachePolicy = CachePolicy;

                    byte[] req = Encoding.UTF8.GetBytes(post);
                    request.ContentLength = req.Length;

                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(req, 0, req.Length);
                    }

                    try
                    {
                        using (HttpWebResponse resp = request.GetResponse() as HttpWebResponse)
                        {
                            e.Result = GetString(resp);
                        }
                    }
                    catch (WebException ex)
                    {
                        using (HttpWebResponse resp = ex.Response as HttpWebResponse)
                        {
                            e.Result = GetString(resp);
                        }
                    }
                });

                // RunWorkerCompleted is raised through the synchronization context captured by
                // RunWorkerAsync, so when Post is called on the UI thread, action runs there as
                // well; exceptions thrown by action are swallowed.
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, e) =>
                {
                    try
                    {
                        if (action != null)
                        {
                            if (e.Error == null)
                            {
                                action((string)e.Result);
                            }
                            else
                            {
                                action(string.Empty);
                            }
                        }
                    }
                    catch
                    {

                    }
                });

                bw.RunWorkerAsync();
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Asynchronous counterpart of PostSync(url, data) that signs and encodes the same way and
        /// then hands off to Post; the sig entry is added to the caller's dictionary before the
        /// request starts.
        /// </summary>
        public static void Post(string url, IDictionary<string, string> data, Action<string> action)
        {
            try
            {
                Uri uri = new Uri(url);
                if (uri.Host == Host.Host || uri.Host.EndsWith("." + Host.Host, StringComparison.Ordinal))
                {
                    sigParams(data);
                }

                string post = string.Join("&", (from o in data
                                                      select string.Format("{0}={1}"
                                                      , o.Key
                                                      , Uri.EscapeDataString(o.Value))).ToArray());

                Post(url, post, action);
            }
            catch
            {

            }
        }

        /// <summary>
        /// 生成签名数据
        /// </summary>
        private static string sigParams(IDictionary<string, string> Params)
        {
            // Signs all current entries sorted by key and written as key=value with no separator
            // between pairs. A fixed suffix is appended, and the text is hashed with
            // Common.UserMd5 and lowercased into Params["sig"]. For example, {b=2, a=1} hashes
            // "a=1b=2" plus the suffix. Values are signed unescaped, although the body sends them
            // escaped. A sig entry already in Params, such as one left by an earlier call, is part
            // of the signed text before it is replaced.
            var sig = from o in Params
                      orderby o.Key
                      select o;

            StringBuilder stringBuilder = new StringBuilder();
            foreach (var item in sig)
            {
                stringBuilder.Append(item.Key);
                stringBuilder.Append("=");
                stringBuilder.Append(item.Value);
            }

            stringBuilder.Append("YOUR_SIGN_SECRET");

            Params["sig"] = Common.UserMd5(stringBuilder.ToString(), "x2").ToLower();

            return string.Join("&", (from o in Params
                                     select string.Format("{0}={1}", o.Key
                                     , Uri.EscapeDataString(o.Value))).ToArray());
        }

        

        /// <summary>
        /// 获取返回的Stream
        /// </summary>
        /// <param name="response">返回的对象</param>
        private static string GetString(HttpWebResponse response)
        {
            // Reads the whole body as text. StreamReader decodes it as UTF-8 unless a byte order
            // mark says otherwise, whatever charset the response declares. A null response throws
            // here.
            using (Stream stream = response.GetResponseStream())
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// 异步调用HttpGet
        /// </summary>
        public static void GetAsync(string url,Action<string,object[]> action,params object[] args)
        {
            try
            {
                Uri uri = new Uri(url);

                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler((s, e) =>
                {
                    // Get runs on a worker thread, and any exception it throws, such as a failure
                    // with no response, surfaces as e.Error.
                    e.Result = Http.Get(url);
                });

                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, e) =>
                {
                    try
                    {
                        if (action != null && e.Error == null)
                        {
                            action((string)e.Result,args);
                            return;
                        }
                    }
                    catch
                    {

                    }
                    // Reached when the worker failed; action then receives an empty string
                    // together with the same args.
                    if (action != null)
                    {
                        action(string.Empty,args);
                    }
                });

                bw.RunWorkerAsync();
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// GET方法
        /// </summary>
        public static string Get(string url)
        {
            // Blocking GET with Auth cookies, the shared cache policy and gzip decompression.
            // Unlike PostSync it has no outer catch, so a bad URL or a failure without a response
            // throws to the caller, while an HTTP error status still returns the error body.
            HttpWebRequest request = Http.Create(url);
            request.CookieContainer = global::DorreTor.OAuth.Auth.Current.GetCookieContainer(url);

            request.CachePolicy = CachePolicy;
            request.AutomaticDecompression = DecompressionMethods.GZip;
            request.Method = "GET";

            try
            {
                using (HttpWebResponse resp = request.GetResponse() as HttpWebResponse)
                {
                    return GetString(resp);
                }
            }
            catch (WebException ex)
            {
                using (HttpWebResponse resp = ex.Response as HttpWebResponse)
                {
                    return GetString(resp);
                }
            }
        }

        /// <summary>
        /// 异步调用HttpGet
        /// </summary>
        public static void GetAsync(string url, Action<string> action)
        {
            // An invalid URL makes new Uri throw, the exception is swallowed and action is not
            // called; otherwise action receives the body, or an empty string when Get threw.
            try
            {
                Uri uri = new Uri(url);

                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler((s, e) =>
                {
                    e.Result = Http.Get(url);
                });

                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, e) =>
                {
                    try
                    {
                        if (action != null && e.Error == null)
                        {
                            action((string)e.Result);
                            return;
                        }
                    }
                    catch
                    {

                    }
                    if (action != null)
                    {
                        action(string.Empty);
                    }
                });

                bw.RunWorkerAsync();
            }
            catch
            {

            }
        }
    }
}
