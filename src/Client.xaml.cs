/*
 * Offers download pages for the companion apps. The page is its own DataContext so the XAML can
 * read IsWin8. Each button handler hands a fixed web address to Process.Start so the system's
 * default handler opens it, and the back button returns through the navigation service. The Win8
 * handler tries the store protocol first and falls back to a web page.
 */
using System;
using System.Windows;
using DorreTor.Module;

namespace DorreTor
{
    /// <summary>
    /// Client.xaml 的交互逻辑
    /// </summary>
    public partial class Client : CustomPage
    {
        public Client()
        {
            InitializeComponent();
            DataContext = this;
        }

        public bool IsWin8
        {
            get
            {
                var version = Environment.OSVersion.Version;
                // True for 6.2 and later. Version 6.1 gives false.
                return version >= new Version(6, 2);
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the page this one was navigated from.
            NavigationService.GoBack();
        }

        private void Android(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/android.html");
        }
        private void IPhone(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/iphone.html");
        }
        private void IPad(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/ipad.html");
        }
        private void Wp7(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/wp.html");
        }
        private void Wp8(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/wp8.html");
        }
        /// <summary>
        /// Tries the ms-windows-store protocol first; if Process.Start throws, it opens the store's
        /// web page instead.
        /// </summary>
        private void Win8(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(string.Format("ms-windows-store:PDP?PFN={0}", "STORE_PACKAGE_FAMILY_NAME"));
            }
            catch
            {
                System.Diagnostics.Process.Start("http://apps.microsoft.com/windows/zh-CN/app/hd/STORE_APP_ID");
            }
        }
    }
}
