using System.Windows.Controls;

namespace ObreFen.WPF
{
	/// <summary>
	/// Логика взаимодействия для SearchPlayerControl.xaml
	/// </summary>
	public partial class SearchPlayerControl : UserControl
	{
		public SearchPlayerControl()
		{
			InitializeComponent();
		}
	}
}
