/*
 * Shows the user's info and, on click, opens one of two menus below the control, depending on
 * whether Auth.Current reports a login. The logged-in menu offers favorites, account settings and
 * logout; the logged-out menu offers login and registration. Settings and registration start the
 * login flow with a URL taken from the app's API data. While loaded, the control listens for login
 * events and refreshes its bound data on each one.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorreTor.OAuth
{
	/// <summary>
	/// Interaction logic for UserInfoControl.xaml
	/// </summary>
	public partial class UserInfoControl : UserControl
	{
		private UserInfoData Data { get; set; }

		private ContextMenu LoginMenu;
		private ContextMenu LogoutMenu;

		public UserInfoControl()
		{
			this.InitializeComponent();

			this.Data = new UserInfoData();
			this.DataContext = this.Data;

			LoginMenu = new ContextMenu();
			MenuItem miFav = new MenuItem() { Header = "我的收藏" };
			miFav.Click += (s, e) => { App.NavigationWindow.Navigate(new FavPage()); };
			LoginMenu.Items.Add(miFav);
			LoginMenu.Items.Add(new Separator());
			MenuItem miSetting = new MenuItem() { Header = "帐户设置" };
			miSetting.Click += (s, e) => { Auth.Current.Login(App.CurrentApp.Api.user.account); };
			LoginMenu.Items.Add(miSetting);
			LoginMenu.Items.Add(new Separator());
			MenuItem miLogout = new MenuItem() { Header = "退出" };
			miLogout.Click += (s, e) => { Auth.Current.Logout(); };
			LoginMenu.Items.Add(miLogout);

			LogoutMenu = new ContextMenu();
			MenuItem miLogin = new MenuItem() { Header = "登录" };
			miLogin.Click += (s, e) => { Auth.Current.Login(null); };
			LogoutMenu.Items.Add(miLogin);
			LogoutMenu.Items.Add(new Separator());
			MenuItem miRegister = new MenuItem() { Header = "注册" };
			miRegister.Click += (s, e) => { Auth.Current.Login(App.CurrentApp.Api.user.register); };
			LogoutMenu.Items.Add(miRegister);

			// Both menus are built once and only positioned under this control; UserClick picks
			// which one to open.
			LoginMenu.PlacementTarget = this;
			LogoutMenu.PlacementTarget = this;

			LoginMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
			LogoutMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

			// Subscribing on Loaded and removing on Unloaded stops the shared Auth.Current event
			// from calling this control after it leaves the tree.
			this.Loaded += UserInfoControl_Loaded;
			this.Unloaded += UserInfoControl_Unloaded;
		}

		private void UserInfoControl_Unloaded(object sender, RoutedEventArgs e)
		{
			Auth.Current.OnLogin -= oAuth_Login;
		}

		private void UserInfoControl_Loaded(object sender, RoutedEventArgs e)
		{
			Auth.Current.OnLogin += oAuth_Login;
		}

		private void oAuth_Login(Auth sender, Auth.LoginEventArgs args)
		{
			Data.Refresh();
		}

		private void UserClick(object sender, RoutedEventArgs e)
		{
			if (Auth.Current.Available)
			{
				LoginMenu.IsOpen = true;
			}
			else
			{
				LogoutMenu.IsOpen = true;
			}
		}
	}
}
