using System.Windows.Controls;

namespace ObreFen.WPF
{
	/// <summary>
	/// Логика взаимодействия для PlayerEditTournamentControl.xaml
	/// </summary>
	public partial class PlayerEditTournamentControl : UserControl
	{
		public PlayerEditTournamentControl()
		{
			InitializeComponent();
		}
	}
}
