/*
 * Code-behind for the Test page; its constructor only loads the XAML content.
 */
using System.Windows.Controls;

namespace DorreTor
{
    public partial class Test : Page
    {
        public Test()
        {
            InitializeComponent();
        }
    }
}
