/*
 * Code-behind that loads the team-cards report XAML and, through the second constructor, sets the
 * given object as its data context.
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
	/// <summary>
	/// Interaction logic for TeamCardsPdfView.xaml
	/// </summary>
	public partial class TeamCardsPdfView : UserControl
	{
		public TeamCardsPdfView()
		{
			InitializeComponent();
		}

		public TeamCardsPdfView(object dataContext)
		{
			InitializeComponent();
			DataContext = dataContext;
		}
	}
}
