using System;
using System.Windows;

namespace DorreTor.Module
{
    /// <summary>
    /// A short notice in the main window (MainWindow.Toast).
    /// </summary>
    public static class Toast
    {
        public static void Show(string msg)
        {
            Show("爱壁纸", msg);
        }

        /// <summary>
        /// Safe from any thread: the notice is handed to the UI thread. Nothing is shown while the
        /// main window does not exist yet.
        /// </summary>
        public static void Show(string title, string msg)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (App.Root != null)
                {
                    App.Root.Toast(title, msg);
                }
            }));
        }
    }
}
