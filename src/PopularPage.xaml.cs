/*
 * Shows the popular page, bound to a fresh PopularViewModel.
 */
using System.Windows.Controls;
using DorreTor.Data;
using DorreTor.Module;

namespace DorreTor
{
	public partial class PopularPage : CustomPage
	{
		public PopularPage()
		{
			this.InitializeComponent();
			this.DataContext = new PopularViewModel();
		}
	}
}
