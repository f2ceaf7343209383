/*
 * A PDF page with two teams of a game side by side (AllTeamsPdfViewModel).
 */
using System.Windows.Controls;

namespace ObreFen.WPF.Views.GameReport.Team
{
    public partial class AllTeamsPdfView : UserControl
    {
        public AllTeamsPdfView()
        {
            InitializeComponent();
        }

        public AllTeamsPdfView(object dataContext)
        {
            InitializeComponent();
            DataContext = dataContext;
        }
    }
}
