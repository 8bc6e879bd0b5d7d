/*
 * Code-behind for an about page that binds to its own read-only properties to show the app
 * version, the runtime version and the base directory. It also handles a back button and two
 * clicks that pass a web address or the base directory to the shell.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.IO;

using DorreTor.Module;

namespace DorreTor
{
    /// <summary>
    /// About.xaml 的交互逻辑
    /// </summary>
    public partial class About : CustomPage
    {
        public About()
        {
            InitializeComponent();

            // Making the page its own data context lets the XAML bind straight to Version,
            // Framework and Directory.
            this.DataContext = this;
        }

        public string Version
        {
            get
            {
                return App.version;
            }
        }

        public string Framework
        {
            get
            {
                return Environment.Version.ToString();
            }

        }

        public string Directory
        {
            get
            {
                return "当前运行目录: " + AppDomain.CurrentDomain.BaseDirectory;
            }

        }


        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Works only when a navigation host has back history for this page.
            this.NavigationService.GoBack();
        }

        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://www.wallpaper-site.example");
        }

        private void StackPanel_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            // The shell opens a folder path in the file browser.
            Process.Start(AppDomain.CurrentDomain.BaseDirectory);
        }
    }
}
