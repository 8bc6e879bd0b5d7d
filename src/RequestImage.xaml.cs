/*
 * Lists wallpaper requests from the API's imagehelp entry and lets a logged-in user post a new
 * request or up-vote one. Up, Send and the Enter key each check login first; Send and Enter also
 * reject blank text before passing it to the data model. Picking a list entry opens its chat page
 * with the entry's posts URL and content, and Refresh clears the list and reloads it.
 */
using DorreTor.Api;
using DorreTor.Data;
using DorreTor.OAuth;
using DorreTor.Module;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MessageBox = System.Windows.MessageBox;

namespace DorreTor
{
	/// <summary>
	/// Interaction logic for RequestImage.xaml
	/// </summary>
	public partial class RequestImage
	{
		/// <summary>
		/// Holds items whose vote was already sent; a second click on the same item is ignored, and
		/// entries are never removed.
		/// </summary>
		private HashSet<ApiRequestImage> mQueue;
		/// <summary>
		/// 作界面元素数据模型的公布。
		/// </summary>
		public RequestImageData Data { get; set; }

		/// <summary>
		/// 作界面的构造方法。
		/// </summary>
		public RequestImage()
		{
			this.InitializeComponent();

			Data = new RequestImageData();
			mQueue = new HashSet<ApiRequestImage>();

			this.DataContext = Data;
			if (App.CurrentApp.Api.imagehelp != null)
			{
				Data.Request(App.CurrentApp.Api.imagehelp.api);
			}
		}

		private void Up(object sender, RoutedEventArgs e)
		{
			if (!Auth.Current.Available)
			{
				MessageBox.Show("您需要登录才能使用此功能.");
				return;
			}
			var item = (sender as FrameworkElement).Tag as ApiRequestImage;
			if (mQueue.Contains(item))
			{
				return;
			}

			// The item is added before the post returns, so rapid double clicks send one vote even
			// if that request fails.
			mQueue.Add(item);

			Http.Post(item.top, "top=1", html =>
			{
				var result = JsonParser.Parse<ApiResult>(html);
				if (result != null && result.state == 0)
				{
					// The reply's count replaces the shown vote total, and Notify updates the
					// bound view.
					item.top_hits = result.count;
					item.Notify();
					Toast.Show("成功");
				}
				else
				{
					Toast.Show("失败");
				}
			});
		}

		/// <summary>
		/// 响应UI事件，发送求壁纸请求消息.
		/// </summary>
		private void Send(object sender, RoutedEventArgs e)
		{
			if (!Auth.Current.Available)
			{
				MessageBox.Show("您需要登录才能使用此功能.");
				return;
			}

			var url = tbKey.Text.Trim();
			if (string.IsNullOrEmpty(url))
			{
				MessageBox.Show("内容不能为空.");
				return;
			}
			Data.Send(url);
		}

		/// <summary>
		/// 同样是发送请求消息，但这是用Enter按键来触发的。
		/// </summary>
		private void tbKey_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				if (!Auth.Current.Available)
				{
					MessageBox.Show("您需要登录才能使用此功能.");
					return;
				}
				var url = tbKey.Text.Trim();
				if (string.IsNullOrEmpty(url))
				{
					MessageBox.Show("内容不能为空.");
					return;
				}
				Data.Send(url);
			}
		}

		private void ListSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var lb = sender as System.Windows.Controls.ListBox;
			if (lb.SelectedIndex == -1)
			{
				return;
			}
			var item = lb.SelectedItem as ApiRequestImage;
			App.NavigationWindow.Navigate(new RequestImageChat(item.posts, item.content));
			// Clearing the selection lets the same entry be picked again; the -1 check above skips
			// the change event this raises.
			lb.SelectedIndex = -1;
		}

		private void Refresh(object sender, RoutedEventArgs e)
		{
			Data.Data.Clear();
			// As in the constructor, no list entry leaves the list empty.
			if (App.CurrentApp.Api.imagehelp != null)
			{
				Data.Request(App.CurrentApp.Api.imagehelp.api);
			}
		}

	}
}
