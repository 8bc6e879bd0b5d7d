/*
 * Runs a small HTTP control endpoint on localhost, bound to the first port in a fixed list that
 * starts successfully. Requests are served one at a time: each completed request is handled and
 * only then is the next receive armed, until the listener stops or an exit request shuts the
 * application down. Routes set a wallpaper from a file path, report the monitor count, answer a
 * liveness check, or exit.
 */
namespace DorreTor.Module.Auto
{
    using DorreTor.Data;
    using DorreTor.Module.AutoDesk;
    using System;
    using System.Drawing.Drawing2D;
    using System.Windows;
    using System.Windows.Interop;
    using System.IO;
    using System.Net;


    public class Http
    {
        /// <summary>
        /// Tried in this order; the first port the listener can start on wins.
        /// </summary>
        private static int[] PORT = new int[] {
            33300, 33301, 33302, 33303, 33304,
            44400, 44401, 44402, 44403, 44404
        };

        private HttpListener _http;

        public void Start()
        {
            foreach (int p in PORT)
            {
                try
                {
                    // Stops any listener left from an earlier failed attempt or a previous Start
                    // before creating a new one.
                    this.Stop();

                    _http = new HttpListener();
                    _http.AuthenticationSchemes = AuthenticationSchemes.Anonymous;
                    _http.Prefixes.Add(string.Format("http://localhost:{0}/", p));
                    _http.Start();
                    _http.BeginGetContext(AsyncCallback, _http);
                }
                catch
                {
                    // A port that fails to register or start is skipped; if every port fails, no
                    // listener is left running.
                    continue;
                }

                break;
            }
        }

        public void Stop()
        {
            try
            {
                if (_http != null) _http.Stop();
            }
            catch { }
        }

        private void AsyncCallback(IAsyncResult async)
        {
            HttpListener http = async.AsyncState as HttpListener;

            // After Stop the listener is no longer listening, so the callback returns without
            // re-arming and the receive loop ends.
            if (http.IsListening)
            {
                Boolean isExit = false;

                HttpListenerContext context = http.EndGetContext(async);
                try
                {
                    // Any exception from a handler is swallowed, so a bad request still leads to
                    // the next receive.
                    isExit = this.Handle(context);
                }
                catch { }

                // Shutdown goes through the UI dispatcher because this callback runs on a
                // thread-pool thread, and no further receive is armed.
                if (isExit)
                {
                    // Make sure close process
                    Application.Current.Dispatcher.Invoke(new Action(() => Application.Current.Shutdown(0)));
                    return;
                }

                http.BeginGetContext(AsyncCallback, http);
            }
        }
        private Boolean Handle(HttpListenerContext context)
        {
            Boolean isExit = false;

            HttpListenerRequest req = context.Request;
            using (StreamWriter sw = new StreamWriter(context.Response.OutputStream))
            {
                switch (req.Url.LocalPath.ToLower())
                {
                    case "/cw":
                        string path = req.QueryString.Get("file");
                        string monitorID = req.QueryString.Get("monitor");

                        if (File.Exists(path))
                        {
                            int monitor;
                            // A missing or non-numeric monitor becomes -1; the body stays empty
                            // unless the file exists and SetWallpaper returns true.
                            if (!int.TryParse(monitorID, out monitor)) monitor = -1;
                            if (Wallpaper.SetWallpaper(path, monitor)) sw.Write(0);
                        }
                        break;
                    case "/monitor":
                        // When IsWindows8 is false the count is reported as 0.
                        if (Hardware.Current.IsWindows8)
                        {
                            sw.Write((int)DesktopWallpaper.MonitorCount);
                        }
                        else
                        {
                            sw.Write(0);
                        }
                        break;
                    case "/check":
                        sw.Write(0);
                        break;
                    case "/exit":
                        sw.Write(0);
                        isExit = true;
                        break;
                }
                // Unknown paths also get status 200, with an empty body.
                context.Response.StatusCode = 200;
            }

            return isExit;
        }

        /// <summary>
        /// Enable active desktop by sending a message to <c>Progman</c>.
        /// </summary>
        public static void EnableActiveDesktop()
        {
            IntPtr result = IntPtr.Zero;

            // The 500 ms timeout keeps an unresponsive Progman window from blocking the caller
            // longer than that.
            WinAPI.SendMessageTimeout(WinAPI.FindWindow("Progman", null), 0x52C, IntPtr.Zero, IntPtr.Zero,
                WinAPI.SendMessageTimeoutFlags.SMTO_NORMAL, 500, out result);
        }

        /// <summary>
        /// Support setting timeout
        /// </summary>
        private class HttpClient : WebClient
        {
            public int Timeout { get; set; }

            protected override WebRequest GetWebRequest(Uri address)
            {
                var result = base.GetWebRequest(address);
                // A zero or negative Timeout leaves the request's default timeout untouched.
                if (Timeout > 0) result.Timeout = Timeout;
                return result;
            }
        }
    }
}
