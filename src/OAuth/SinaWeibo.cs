/*
 * Implements a share target that posts the stored access token, the image URL, and the message
 * text followed by a newline and the link to a share URL read from app settings. It then hands the
 * parsed reply to the callback. SinaResult reads that reply: a missing error code means success,
 * and three listed codes count as an expired token.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace DorreTor.OAuth
{
	public partial class Sina : ISend
	{
		public const string key = "weibo";
		private static readonly string postUrl = System.Configuration.ConfigurationManager.AppSettings["WeiboShareUrl"];
		
		public void upload_url_text(string image, string url, string content, Action<IResult> action)
		{
			IDictionary<string, string> data = new Dictionary<string, string>();
			data.Add("access_token", mAuth.access_token);
			data.Add("status", content + "\n" + url);
			data.Add("url", image);

			Module.Http.Post(postUrl, data, r => { if (action != null) action.Invoke(Module.JsonParser.Parse<SinaResult>(r)); });
		}
		
		public override int SumMaxWordWithUrl(string url)
		{
			// For example, a 20-character URL leaves 120 characters for the message.
			return 140 - url.Length;
		}
		
		public override string getIcon()
		{
			if (available())
			{
				return "/image/oauth_weibo.png";
			}
			
			return "/image/oauth_weibo_off.png";
		}

		public override string getKey()
		{
			return key;
		}
	}
	
	public class SinaResult : IResult
	{
		public string error_code;
		public string error;
		
		public bool isSucceeded()
		{
			return error_code == null;
		}

		public string message()
		{
			return error;
		}
		
		public bool isTokenExpire()
		{
			return error_code.Equals("21315") || error_code.Equals("21327") || error_code.Equals("21332");
		}
	}
}
