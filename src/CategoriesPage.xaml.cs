/*
 * Creates a fresh CategoriesViewModel for each page instance and makes it the DataContext for the
 * page's XAML bindings.
 */
using System.Windows;
using System.Windows.Controls;
using DorreTor.Data;
using DorreTor.Module;

namespace DorreTor
{
    /// <summary>
    /// CategoriesPage.xaml 的交互逻辑
    /// </summary>
    public partial class CategoriesPage : CustomPage
    {
        public CategoriesPage()
        {
            InitializeComponent();
            DataContext = new CategoriesViewModel();
        }
    }
}
