/*
 * Popup help control whose close handler asks the app root to dismiss this same popup.
 */
using System.Windows.Controls;

namespace DorreTor.upload
{
    public partial class Help : UserControl
    {
        public Help()
        {
            InitializeComponent();
        }

        private void Close(object sender, System.Windows.RoutedEventArgs e)
        {
            App.Root.PopupCancel(this);
        }
    }
}
