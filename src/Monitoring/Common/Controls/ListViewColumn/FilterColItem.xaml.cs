/*
 * Code-behind for the column filter window; the view model is kept in DataContext. Header clicks
 * toggle the sort on Data or IsChecked, a selection change recomputes the header check, and the
 * Find routed command is forwarded to ShowSearchWindowCommand.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Shared.Command;

namespace Monitoring.Common.Controls.ListViewColumn
{
	public partial class ColumnFilterWindow : Window
	{
		public ColumnFilterViewModel ViewModel
		{
			get
			{
				return this.DataContext as ColumnFilterViewModel;
			}
			set
			{
				this.DataContext = value;
			}
		}
		
		public ColumnFilterWindow()
		{
			InitializeComponent();
		}

		private void colFilterValue_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.AddSortDescription("Data");
		}
		
		private void colCheck_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.AddSortDescription("IsChecked");
		}
		
		private void lwvFilterItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ViewModel.ActualColCheckedStatus();
		}

		/// <summary>
		/// Returns early while DataContext holds no ColumnFilterViewModel, which leaves CanExecute
		/// at false.
		/// </summary>
		void commandFind_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			if (ViewModel == null)
				return;
			e.CanExecute = ViewModel.ShowSearchWindowCommand.CanExecute(null);
		}

		void commandFind_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			if (ViewModel == null)
				return;
			ViewModel.ShowSearchWindowCommand.Execute(null);
		}
	}
}
