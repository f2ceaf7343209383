using System.Windows;
using System.Windows.Controls;

namespace ObreFen.WPF
{
	/// <summary>
	/// Логика взаимодействия для EditTournamentDialogControl.xaml
	/// </summary>
	public partial class EditTournamentDialogControl : UserControl
	{
		public EditTournamentDialogControl()
		{
			InitializeComponent();
		}
	}
}
