/*
 * The dialog that picks a tournament and category (SelectTournamentDialogViewModel).
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    public partial class SelectTournamentDialogControl : UserControl
    {
        public SelectTournamentDialogControl()
        {
            InitializeComponent();
        }
    }
}
