using System.Windows;
using System.Windows.Controls;

namespace ObreFen.WPF
{
	/// <summary>
	/// Логика взаимодействия для InputDialogControl.xaml
	/// </summary>
	public partial class InputDialogControl : UserControl
	{
		public InputDialogControl()
		{
			InitializeComponent();
		}
	}
}
