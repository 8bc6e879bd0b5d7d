/*
 * Shows one request's conversation, loaded from a posts URL, and lets a logged-in user reply or
 * up-vote it. The parameterless constructor only binds an empty data model; the URL constructor
 * stores the URL, sets the title and starts the load. Picking a message copies its text into the
 * input box instead of navigating, and Refresh asks the data model to reset.
 */
using DorreTor.Api;
using DorreTor.Data;
using DorreTor.Module;
using DorreTor.OAuth;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using MediaColor = System.Windows.Media.Color;
using MessageBox = System.Windows.MessageBox;

namespace DorreTor
{
	/// <summary>
	/// 求聊天界面的接口类方法
	/// </summary>
	public partial class RequestImageChat
	{
		//界面元素数据模型。
		private RequestImageChatData Data { get; set; }


		/// <summary>
		/// 缺省构造方法。
		/// </summary>
		public RequestImageChat()
		{
			this.InitializeComponent();

			Data = new RequestImageChatData();
			this.DataContext = Data;
		}

		/// <summary>
		/// 带参数的构造方法。这个方法会对界面进行加载。
		/// </summary>
		public RequestImageChat(string url, string name)
			: this()
		{
			Data.Url = url;
			this.Title = name;
			Data.Request(url);
		}

		private void ListSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var lb = (System.Windows.Controls.ListBox)sender;
			if (lb.SelectedIndex == -1)
			{
				return;
			}
			var item = lb.SelectedItem as ApiRequestImage;
			if (!string.IsNullOrEmpty(item.content))
			{
				tbKey.Text = item.content;
			}
			// Clearing the selection lets the same message be picked again; the -1 guard above
			// skips the event this raises.
			lb.SelectedIndex = -1;
		}

		private void tbKey_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				if (!Auth.Current.Available)
				{
					MessageBox.Show("您需要登录才能使用此功能.");
					return;
				}
				var content = tbKey.Text.Trim();
				if (string.IsNullOrEmpty(content))
				{
					MessageBox.Show("内容不能为空.");
					return;
				}
				// Pressing Enter repeats the Send button's login and empty-text checks before
				// sending.
				Data.Send(content);
			}
		}

		private void Send(object sender, RoutedEventArgs e)
		{
			if (!Auth.Current.Available)
			{
				MessageBox.Show("您需要登录才能使用此功能.");
				return;
			}
			var content = tbKey.Text.Trim();
			if (string.IsNullOrEmpty(content))
			{
				MessageBox.Show("内容不能为空.");
				return;
			}
			Data.Send(content);
		}

		private void Up(object sender, RoutedEventArgs e)
		{
			if (!Auth.Current.Available)
			{
				MessageBox.Show("您需要登录才能使用此功能.");
				return;
			}
			Data.Up();
		}

		private void Refresh(object sender, RoutedEventArgs e)
		{
			Data.Reset();
		}
	}
}
