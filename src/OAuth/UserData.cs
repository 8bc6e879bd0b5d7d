namespace DorreTor.OAuth
{
    /// <summary>
    /// The signed-in user as Api.user.init and the login pages (login_succeeded) give it; Auth keeps
    /// it in the "config.oauth" setting. user_id is above zero when logged in, -1 when logged out.
    /// </summary>
    public class UserData
    {
        public int user_id { get; set; }

        public bool is_vip { get; set; }

        /// <summary>
        /// The lwc cookie sent to the program's server.
        /// </summary>
        public string cookie { get; set; }

        public UserOAuth[] oauth { get; set; }
    }

    /// <summary>
    /// One bound share provider: source is the key of Auth.Providers ("tencent", "weibo").
    /// </summary>
    public class UserOAuth
    {
        public string source { get; set; }

        public string access_token { get; set; }

        public string openid { get; set; }

        /// <summary>
        /// The page that binds the provider again (shown by Auth.Login when the token expired).
        /// </summary>
        public string oauth_url { get; set; }

        public UserShare[] share { get; set; }
    }

    /// <summary>
    /// One share target of a provider: call names the ISend method ("add_share", "upload_url_text"),
    /// id is reported to share.api as source_id.
    /// </summary>
    public class UserShare
    {
        public string call { get; set; }

        public int id { get; set; }

        public string name { get; set; }
    }
}
