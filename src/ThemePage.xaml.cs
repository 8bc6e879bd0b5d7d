/*
 * Code-behind for a theme list page that binds to a ThemeViewModel and passes theme button clicks
 * to its DownloadTheme method. Each theme button carries its Theme object in Tag. One button
 * passes a null target path. The other first asks the user for a .themepack file name in a save
 * dialog and downloads only if the dialog is confirmed. List selection is cleared at once, so rows
 * never stay selected.
 */
using DorreTor.Api;
using DorreTor.Data;
using DorreTor.Module;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace DorreTor
{
    public partial class ThemePage : CustomPage
    {
        public ThemeViewModel Data { get; set; }
        public ThemePage()
        {
            InitializeComponent();
            Data = new ThemeViewModel();
            DataContext = Data;
        }

        private void lbThemeData_SelectionChanged(object sender, SelectionChangedEventArgs a)
        {
            ListBox listbox = sender as ListBox;
            if (listbox.SelectedIndex == -1)
            {
                return;
            }
            // Resetting to -1 raises SelectionChanged again, and the early return above ends that
            // second call.
            listbox.SelectedIndex = -1;
        }

        private void btnTheme_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            Theme theme = button.Tag as Theme;
            Data.DownloadTheme(theme.url, null);
        }

        private void btnThemeLoad_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            Theme theme = button.Tag as Theme;
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.RestoreDirectory = true;
            dialog.Filter = "themepack files(*.themepack)|*.themepack";
            dialog.FileName = theme.name;
            if (dialog.ShowDialog() == true)
            {
                Data.DownloadTheme(theme.url, dialog.FileName);
            }
        }
    }
}
