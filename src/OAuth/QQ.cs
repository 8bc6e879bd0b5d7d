/*
 * Share provider registered under "tencent". add_share posts an image, a link and text, together
 * with the stored token and openid, to the QQShareUrl endpoint and hands the parsed QQResult to
 * the callback. Its signature is the one Auth's reflection lookup searches for.
 */
using DorreTor.Module;
using System;
using System.Collections.Generic;

namespace DorreTor.OAuth
{
    public class QQ : ISend
    {
        private static readonly string postUrl = System.Configuration.ConfigurationManager.AppSettings["QQShareUrl"];

        public const string key = "tencent";

        /// <summary>
        /// Requires credentials from setOAuth, since mAuth is read directly. A null action means
        /// the reply is discarded.
        /// </summary>
        public void add_share(string image,string url, string content, Action<IResult> action)
        {
            IDictionary<string, string> dictionary = new Dictionary<string, string>();

            dictionary.Add("access_token", mAuth.access_token);
            dictionary.Add("oauth_consumer_key", "YOUR_QQ_APP_ID");
            dictionary.Add("openid", mAuth.openid);
            dictionary.Add("title", content);
            dictionary.Add("url", url);
            dictionary.Add("images",image);

            Http.Post(postUrl, dictionary, (string r) =>
            {
                if (action != null)
                {
                    action(JsonParser.Parse<QQResult>(r));
                }
            });
        }

        public override int SumMaxWordWithUrl(string url)
        {
            // The limit is the same for every url.
            return 140;
        }

        public override string getIcon()
        {
            if (available())
            {
                return "/image/oauth_tencent.png";
            }
            return "/image/oauth_tencent_off.png";
        }

        public override string getKey()
        {
            return key;
        }
    }

    public class QQResult : IResult
    {
        public int ret;
        public string msg;

        public bool isSucceeded()
        {
            // Zero means success; any other ret is a failure, and isTokenExpire separates three of
            // those codes.
            return ret == 0;
        }

        public string message()
        {
            return msg;
        }

        public bool isTokenExpire()
        {
            return ret == 100014
                || ret == 100015
                || ret == 100007;
        }
    }
}
