/*
 * A blank page that, once loaded, removes every back entry from the main window's frame1 so there
 * is nothing to go back to, then calls GC.Collect to reclaim memory at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DorreTor.Module;

namespace DorreTor
{
    public partial class Empty : Page
    {
        public Empty()
        {
            InitializeComponent();
            Loaded += Empty_Loaded;
        }

        void Empty_Loaded(object sender, RoutedEventArgs e)
        {
            MainWindow window = App.CurrentApp.MainWindow;
            if (window != null)
            {
                while (window.frame1.CanGoBack)
                { 
                    window.frame1.RemoveBackEntry();
                }
            }

            GC.Collect();
        }
    }
}
