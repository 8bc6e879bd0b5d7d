/*
 * Shows a share dialog for one wallpaper item, using a share target that Auth.Current looks up by
 * key. Reset must run first: it stores the key and item, shows the target's name and a fixed
 * message, and loads the item's details when its user is missing. It then caps the message length
 * by the share URL and shows the share picture. Share calls the target's reflected send method; on
 * success it posts the target id to the item's share API and closes the popup, while an
 * unavailable target or expired token starts a login.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using MessageBox = System.Windows.MessageBox;
using DorreTor.Module;
using System.Collections.Generic;

namespace DorreTor.OAuth
{
	public partial class ShareControl : UserControl
	{
		private string mKey;
		private Api.ApiItem mItem;

        public ShareControl()
        {
            this.InitializeComponent();

            this.Loaded += ShareControl_Loaded;
            this.Unloaded += ShareControl_Unloaded;
        }

        private void ShareControl_Unloaded(object sender, RoutedEventArgs e)
        {
			Auth.Current.OnLogin -= Current_Login;
        }

        private void ShareControl_Loaded(object sender, RoutedEventArgs e)
        {
			Auth.Current.OnLogin += Current_Login;
        }

		public void Reset(string key, Api.ApiItem item)
		{
			try
			{
				mKey = key;
				mItem = item;
				var method = Auth.Current.Get(key);
				ShareTitle.Text = method.name;

				ShareContent.Text = ("我在『爱壁纸』这个应用里发现一张超好看的手机壁纸，分享给你！如果喜欢，你也可以来这里看看。：）#我爱壁纸#");

				if (item.user == null)
				{
					// Details arrive asynchronously, so the length cap and picture are set only
					// once the reply parses.
					Http.GetAsync(item.detail, html =>
					{
						var data = JsonParser.Parse<Api.ApiDetail>(html);
						if (data != null)
						{
							item.user = data.user;
							item.share = data.share;
							this.ShareContent.MaxLength = method.source.SumMaxWordWithUrl(mItem.share.url);
							this.ShareImage.Source = new BitmapImage(new Uri(mItem.share.pic));
						}
					});
				}
				else
				{
					this.ShareContent.MaxLength = method.source.SumMaxWordWithUrl(mItem.share.url);
					this.ShareImage.Source = new BitmapImage(new Uri(mItem.share.pic));
				}
			}
			catch
			{
			}
		}

		private void Current_Login(
			Auth sender,
			Auth.LoginEventArgs args)
		{
			if (args.Status == Auth.LoginEventArgs.LoginStatus.Login)
			{
				// Any successful login while this control is loaded retries the share with the
				// stored key and item.
				Share();
			}
		}

		private void Share(object sender, RoutedEventArgs e)
		{
			Share();
		}

		private void Share()
		{
			var method = Auth.Current.Get(mKey);
			
			if (method.source.available())
			{
				// The arguments follow the send method's parameter order: picture URL, share URL,
				// message text, then the result callback.
				method.method.Invoke(method.source, new object[] { 
					
					mItem.share.pic, mItem.share.url, ShareContent.Text, new Action<IResult>(result =>
					{
						if (result != null)
						{
							if (result.isSucceeded())
							{
								var data = new Dictionary<string, string>();
								data.Add("source_id", method.id.ToString());
								Http.Post(mItem.share.api, data, json =>
								{
									var v = JsonParser.Parse<Api.ApiResult>(json);
									Common.Echo(v);
									Close(null, null);
								});
							}else if(result.isTokenExpire()){
								Auth.Current.Login(method.oauthUrl);
							}
							else
							{
								Toast.Show("爱壁纸", result.message());
							}
						}
						else
						{
							Toast.Show("爱壁纸", "分享失败");
						}
					})
				
				});
			}
			else
			{
				Auth.Current.Login(method.oauthUrl);
			}
		}

		private void Close(object sender, RoutedEventArgs e)
		{
			App.Root.PopupCancel(this);
		}
	}
}
