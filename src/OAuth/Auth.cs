/*
 * Keeps the signed-in user's session for the whole app through one lazily created shared instance.
 * It loads saved user JSON at construction and accepts fresh JSON from the login page or a server
 * call. Each accepted update becomes a cookie value, per-provider credentials and a table of share
 * methods. Listeners on OnLogin hear a Login status after each accepted update and a Logout status
 * when the session is dropped. The escaped cookie goes out either as an lwc cookie in the shared
 * container or as an lwc query parameter. Favourite toggling and the share menu both need a
 * session and offer login otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Net;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows;
using DorreTor.Module;
using DorreTor.Data;
using DorreTor.Api;
using System.Windows.Forms.Integration;

namespace DorreTor.OAuth
{
    public class Auth
    {
        private const string CONFIG_FILE = "oauth.config";

        public delegate void LoginDelegate(Auth sender, LoginEventArgs args);

        /// <summary>
        /// A new instance reports Logout unless Status is set, which is how Logout raises its event
        /// with no extra setup.
        /// </summary>
        public class LoginEventArgs : EventArgs
        {
            public enum LoginStatus
            {
                Login,
                Logout,
            }

            public LoginStatus Status { get; set; }

            public LoginEventArgs()
            {
                Status = LoginStatus.Logout;
            }
        }

        /// <summary>
        /// Backing multicast list for OnLogin; it is null while nobody is subscribed, which is why
        /// update and Logout check it before invoking.
        /// </summary>
        private LoginDelegate loginHandlers;
        public event LoginDelegate OnLogin
        {
            // Combines the handler into a new list and publishes it with CompareExchange, retrying
            // whenever another thread replaced loginHandlers between the read and the swap, so a
            // concurrent subscription is not overwritten.
            add
            {
                LoginDelegate OldHandler;
                LoginDelegate CurrentHandler = loginHandlers;
                do
                {
                    OldHandler = CurrentHandler;
                    LoginDelegate NewHandler = (LoginDelegate)Delegate.Combine(OldHandler, value);
                    CurrentHandler = System.Threading.Interlocked.CompareExchange(ref loginHandlers, NewHandler, OldHandler);
                } while (CurrentHandler != OldHandler);

            }

            // Same retry loop as add, using Delegate.Remove; removing a handler that was never
            // added leaves the list as it was.
            remove
            {
                LoginDelegate OldHandler;
                LoginDelegate CurrentHandler = loginHandlers;
                do
                {
                    OldHandler = CurrentHandler;
                    LoginDelegate NewHandler = (LoginDelegate)Delegate.Remove(OldHandler, value);
                    CurrentHandler = System.Threading.Interlocked.CompareExchange(ref loginHandlers, NewHandler, OldHandler);
                } while (CurrentHandler != OldHandler);

            }
        }

        /// <summary>
        /// Assigned only inside Current, on first access.
        /// </summary>
        private static Auth mCurrent;

        /// <summary>
        /// Null means signed out; Available, IsVip and updateMethod all depend on it.
        /// </summary>
        public UserData oAuth { get; set; }
        /// <summary>
        /// Keyed by the oauth source string in the user data; updateMethod builds share methods
        /// only for sources present here.
        /// </summary>
        public Dictionary<string, ISend> Providers = new Dictionary<string, ISend>();

        /// <summary>
        /// Share methods keyed as source-call, e.g. "tencent-add_share"; rebuilt by updateMethod
        /// and read by Get and Share.
        /// </summary>
        private Dictionary<string, SendMethod> methods = new Dictionary<string, SendMethod>();

        private CookieContainer CookieJar { get; set; }

        public string Cookie { get; set; }

        /// <summary>
        /// Items whose favourite request is still in flight, keyed by item.key, so a second Fav on
        /// the same item is refused until the reply arrives.
        /// </summary>
        private Dictionary<string, ApiItem> FavQueue = new Dictionary<string, ApiItem>();

        /// <summary>
        /// The jar starts with an empty lwc cookie for Http.Host. Providers are registered before
        /// LoadFromFile because update hands them credentials from the saved data.
        /// </summary>
        public Auth()
        {
            CookieJar = new CookieContainer();
            CookieJar.Add(Http.Host, new Cookie("lwc", string.Empty));

            Providers.Add("tencent", new QQ());
            Providers.Add("weibo", new Sina());

            LoadFromFile();
        }

        public static Auth Current
        {
            get
            {
                if (mCurrent == null)
                {
                    mCurrent = new Auth();
                }
                return mCurrent;
            }
        }

        /// <summary>
        /// Asks the server to resend the user data and feeds the reply to update; skipped when no
        /// API is configured or there is no cookie to identify the user.
        /// </summary>
        public void InitFromUrl()
        {
            if (App.CurrentApp.Api != null && !string.IsNullOrEmpty(Cookie))
            {
                Http.GetAsync(App.CurrentApp.Api.user.init, update);
            }
        }

        public void LoadFromFile()
        {
            // Reads the JSON that update stored under config.oauth; with no saved entry the
            // default is null.
            string json = Settings.Get<string>("config.oauth", null);
            update(json); 
        }

        /// <summary>
        /// Accepts user JSON from the settings store, the init call or the login page. A positive
        /// user_id replaces the session and -1 forces Logout. Null data or any other id is ignored,
        /// and the current state stays as it was.
        /// </summary>
        public void update(string json)
        {
            UserData data = JsonParser.Parse<UserData>(json);
            if (data != null)
            {
                if (data.user_id > 0)
                {
                    oAuth = data;

                    // If the new data carries no cookie, the previous Cookie value is kept.
                    makeCookieStore(oAuth);
                    // Every provider loses its credentials first, so one missing from the new
                    // oauth list cannot keep an old token; updateMethod then restores the ones
                    // listed.
                    foreach (var o in Providers)
                    {
                        o.Value.setOAuth(null);
                    }

                    updateMethod();

                    if (loginHandlers != null)
                    {
                        // Raised before the data is persisted, so a handler that throws leaves the
                        // settings unwritten.
                        loginHandlers(this, new LoginEventArgs { Status = LoginEventArgs.LoginStatus.Login });
                    }

                    // Re-encoded from the parsed object, so only the fields UserData maps are
                    // saved.
                    Settings.Set<string>("config.oauth", JsonParser.Encode<UserData>(data));
                }
                else if (data.user_id == -1)
                {
                    Logout();
                }
            }
        }

        public bool Available
        {
            get
            {
                return oAuth != null;
            }
        }

        public bool IsVip
        {
            get
            {
                // False whenever signed out, since Available is checked before is_vip is read.
                return Current.Available && Current.oAuth.is_vip;
            }
        }

        /// <summary>
        /// Returns null for an unknown key instead of throwing.
        /// </summary>
        public SendMethod Get(string key)
        {
            if (methods.ContainsKey(key))
            {
                return methods[key];
            }
            return null;
        }

        /// <summary>
        /// Each known source gets its credentials and one SendMethod per share entry. The method is
        /// found by reflection as a public method with parameters (string, string, string,
        /// Action&lt;IResult&gt;), which QQ.add_share matches. When the oauth list is null, the old
        /// table and menu are kept.
        /// </summary>
        private void updateMethod()
        {
            if (Available)
            {
                if (oAuth.oauth != null)
                {
                    methods.Clear();
                    // Drops the cached menu so that Share rebuilds it from the new table.
                    ShareMenu = null;

                    foreach (var o in oAuth.oauth)
                    {
                        if (Providers.ContainsKey(o.source))
                        {
                            try
                            {
                                ISend i = Providers[o.source];
                                i.setOAuth(o);

                                foreach (var p in o.share)
                                {
                                    // GetMethod returns null when no method has this name and
                                    // signature; the SendMethod is still stored, with a null
                                    // method.
                                    MethodInfo method = i.GetType().GetMethod(p.call, new Type[] { typeof(string), typeof(string), typeof(string), typeof(Action<IResult>) });
                                    SendMethod m = new SendMethod
                                    {
                                        source = i,
                                        method = method,
                                        id = p.id,
                                        name = p.name,
                                        oauthUrl = o.oauth_url,
                                    };
                                    // A duplicate key makes Add throw; the catch below then skips
                                    // the rest of this source's shares and keeps those already
                                    // added.
                                    methods.Add(string.Format("{0}-{1}", o.source, p.call), m);
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when already signed in. Otherwise it offers the login popup and
        /// returns false even if the user accepts, because login completes later through update.
        /// </summary>
        public bool LoginAsk(string name = null)
        {
            if (!Available)
            {
                if (MessageBox.Show("你需要登录才能" + (name ?? "访问此功能"), "用户登录", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Login();
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only for a signed-in VIP. A signed-out user gets the login prompt. A
        /// signed-in non-VIP may open the VipUrl page in the default browser, posted with the
        /// unescaped cookie so that the page sees the same session.
        /// </summary>
        public bool vipAsk(string name = null)
        {
            if (!IsVip)
            {
                if (!Available)
                {
                    LoginAsk(name);
                }
                else
                {
                    if (MessageBox.Show(string.Format("VIP会员才能{0}，\n你还不是VIP会员，去了解一下VIP会员吧！", name ?? "访问此功能"), "VIP会员", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        string url = System.Configuration.ConfigurationManager.AppSettings["VipUrl"];
                        Dictionary<string, string> elements = new Dictionary<string, string>();
                        elements["lwc"] = Current.Available ? Uri.UnescapeDataString(Current.Cookie) : string.Empty;
                        Common.GoDefaultWebBrowserByPost(url, elements);
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Pops up the login page at 1/1.2 of the root size, so 1200×900 becomes 1000×750. navigate
        /// overrides the default start page that LoginWindow picks.
        /// </summary>
        public void Login(string navigate = null)
        {
            LoginWindow login = new LoginWindow(navigate);
            login.Width = App.Root.ActualWidth / 1.2f;
            login.Height = App.Root.ActualHeight / 1.2f;

            App.Root.Popup(login);
        }

        /// <summary>
        /// Clears the session, provider credentials and saved settings, and raises OnLogin with the
        /// default Logout status. The share table is left as it is, but Share checks Available
        /// first. A failure while clearing the settings is ignored.
        /// </summary>
        public void Logout()
        {
            oAuth = null;
            clearCookies();

            foreach (var o in Providers)
            {
                o.Value.setOAuth(null);
            }

            if (loginHandlers != null)
            {
                loginHandlers(this, new LoginEventArgs());
            }

            try
            {
                Settings.Clear("config.oauth");
            }
            catch { }
        }

        /// <summary>
        /// Read-once flag: it turns true after a favourite change succeeds, and reading it resets
        /// it, so only the first reader sees true.
        /// </summary>
        public bool RequestRefrash
        {
            get
            {
                if (requestRefrash)
                {
                    requestRefrash = false;
                    return true;
                }
                return false;
            }
        }

        private bool requestRefrash = false;

        /// <summary>
        /// Toggles the item's favourite state on the server and reports (nowFavourite, message) to
        /// action. action gets false with an empty message when signed out, when the item has no
        /// user data, or while a request for the same key is pending. On success the bool is true
        /// only if the item became a favourite, so a successful removal also reports false.
        /// </summary>
        public void Fav(ApiItem item, Action<bool, string> action)
        {
            if (!Available)
            {
                if (MessageBox.Show("您需要登录才能进行此操作。", "彩屏助手", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Login();
                }
                action(false, string.Empty);
            }
            else
            {
                if (item.user == null)
                {
                    action(false, string.Empty);
                    return;
                }

                if (FavQueue.ContainsKey(item.key))
                {
                    action(false, string.Empty);
                    return;
                }

                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary.Add("user_id", oAuth.user_id.ToString());
                dictionary.Add("group_id", item.group_id.ToString());

                string url = item.user.love.create;

                // item.Fav chooses the endpoint, while the reply toggles item.user.love.status.
                if (item.Fav)
                {
                    url = item.user.love.remove;
                }

                // Queued before posting and dequeued first thing in the callback, so the item can
                // be tried again whatever the reply says.
                FavQueue[item.key] = item;
                Http.Post(url, dictionary, (string json) =>
                {
                    FavQueue.Remove(item.key);
                    string info = string.Empty;
                    bool check = false;
                    ApiResult result = JsonParser.Parse<ApiResult>(json);
                    if (result != null)
                    {
                        if (result.state > 0)
                        {
                            // Tells FavPage to reload its list the next time it is shown.
                            requestRefrash = true;

                            item.user.love.status = !item.user.love.status;

                            if (item.counts == null)
                            {
                                item.counts = new ApiCounts();
                            }
                            // Takes the server's new count, stored as text.
                            item.counts.loved = result.count.ToString();


                            if (item.user.love.status)
                            {
                                check = true;
                                info = "添加收藏成功";
                            }
                            else
                            {
                                info = "取消收藏成功";
                            }
                        }
                        else
                        {
                            if (result.info != null)
                            {
                                info = result.info;
                            }
                            else
                            {
                                info = "操作失败";
                            }
                        }
                    }
                    else
                    {
                        // The reply could not be parsed.
                        info = "操作失败";
                    }
                    action(check, info);
                });
            }
        }

        /// <summary>
        /// Built lazily by Share and reset by updateMethod; its Tag holds the item currently being
        /// shared.
        /// </summary>
        private ContextMenu ShareMenu;

        /// <summary>
        /// Opens a menu of share methods for the item, anchored above sender when one is given.
        /// Without a session it opens login instead, and with an empty method table it does
        /// nothing.
        /// </summary>
        public void Share(FrameworkElement element, ApiItem item, UIElement sender = null)
        {
            if (Available)
            {
                if (methods.Count > 0)
                {
                    if (ShareMenu == null)
                    {
                        ShareMenu = new ContextMenu();
                        foreach (var method in methods)
                        {
                            MenuItem menu = new MenuItem
                            {
                                Header = method.Value.name,
                            };
                            // Reads the item from ShareMenu.Tag at click time rather than
                            // capturing item, because the cached menu is reused across calls for
                            // different items.
                            menu.Click += (object s, RoutedEventArgs e) =>
                            {
                                ShareControl share = new ShareControl();
                                share.Width = App.Root.ActualWidth / 1.5;
                                share.Height = App.Root.ActualHeight / 1.5;
                                share.Reset(method.Key, ShareMenu.Tag as ApiItem);
                                App.Root.Popup(share);
                            };

                            ShareMenu.Items.Add(menu);
                            ShareMenu.Items.Add(new Separator());
                        }
                        // Each entry is followed by a separator and the trailing one is removed,
                        // so two methods give item, separator, item.
                        ShareMenu.Items.RemoveAt(ShareMenu.Items.Count - 1);
                    }

                    ShareMenu.Tag = item;
                    if (sender != null)
                    {
                        ShareMenu.PlacementTarget = sender;
                        ShareMenu.Placement = PlacementMode.Top;
                    }
                    ShareMenu.IsOpen = true;
                }
            }
            else
            {
                Login();
            }
        }

        /// <summary>
        /// Returns the shared jar for any url, but writes the current lwc cookie only for
        /// Http.Host's host or its subdomains. With host example.com, img.example.com matches,
        /// while badexample.com does not because of the leading dot. new Uri throws on a relative
        /// or malformed url.
        /// </summary>
        public CookieContainer GetCookieContainer(string url)
        {
            Uri uri = new Uri(url);
            if (uri.Host == Http.Host.Host || uri.Host.EndsWith("." + Http.Host.Host, StringComparison.Ordinal))
            {
                CookieJar.SetCookies(new Uri(string.Format("{0}://{1}", uri.Scheme, uri.Host)), string.Format("lwc={0}", Cookie));
            }
            return CookieJar;
        }

        /// <summary>
        /// Stores the cookie escaped, which is the form GetCookieContainer and Make send and the
        /// form vipAsk unescapes. An empty cookie leaves Cookie unchanged.
        /// </summary>
        public void makeCookieStore(UserData oAuth)
        {
            if (!string.IsNullOrEmpty(oAuth.cookie))
            {
                Cookie = Uri.EscapeDataString(oAuth.cookie);
            }
        }

        /// <summary>
        /// An empty Cookie makes Make return urls untouched and makes InitFromUrl do nothing.
        /// </summary>
        public void clearCookies()
        {
            Cookie = string.Empty;
        }

        /// <summary>
        /// Returns url with exactly one lwc parameter carrying Cookie: existing lwc pairs are
        /// dropped and the new one is appended. For example, ?a=1&amp;lwc=old&amp;b becomes
        /// ?a=1&amp;b=&amp;lwc=X, since a pair without = gets an empty value.
        /// </summary>
        public string Make(string url)
        {
            if (string.IsNullOrEmpty(Cookie))
            {
                return url;
            }
            UriBuilder builder = new UriBuilder(url);
            string query = builder.Query;

            if (!string.IsNullOrEmpty(query))
            {
                // UriBuilder.Query includes the leading '?', which would otherwise stay on the
                // first key.
                query = query.Substring(1);
            }

            string[] queryCols = query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            // A split limit of 2 keeps any '=' inside a value.
            List<KeyValuePair<string, string>> dic = queryCols.Select(o => o.Split(new[] { '=' }, 2)).Where(k => k[0] != "lwc").Select(v => new KeyValuePair<string, string>(v[0], v.Length > 1 ? v[1] : string.Empty)).ToList();

            dic.Add(new KeyValuePair<string, string>("lwc", Cookie));

            var map = dic.Select(o => string.Format("{0}={1}", o.Key, o.Value));

            builder.Query = string.Join("&", map.ToArray());

            return builder.ToString();
        }
    }
}
