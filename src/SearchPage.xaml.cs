/*
 * Page that binds a new SearchViewModel as its DataContext and passes each Search query straight
 * to that view model's Search method.
 */
using DorreTor.Data;
using DorreTor.Module;

namespace DorreTor
{
    /// <summary>
    /// SearchPage.xaml 的交互逻辑
    /// </summary>
    public partial class SearchPage : CustomPage
    {
        public SearchPage()
        {
            InitializeComponent();
            this.DataContext = new SearchViewModel();
        }

        public void Search(string query)
        {
            (this.DataContext as SearchViewModel).Search(query);
        }
    }
}
