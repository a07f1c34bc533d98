/*
 * A dialog for editing one text. Value holds the initial text and is replaced by the text box
 * contents only in Button_Click; Button_Click_1 closes with Value unchanged, so the caller reads
 * Value after the window closes.
 */
using System.Windows;
using System.Windows.Controls;
using Shared.Command;

namespace Monitoring.Common.Dialogs
{
	/// <summary>
	/// Interaction logic for AddComment.xaml
	/// </summary>
	public partial class AddComment : Window
	{
		public string Value = "";
		
		public AddComment(string value)
		{
			Value = value;
			
			InitializeComponent();
			TB.Text = Value;
			TB.Focus();
		}
		
		void Button_Click(object sender, RoutedEventArgs e)
		{
			Value = TB.Text;
			Close();
		}
		void Button_Click_1(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
