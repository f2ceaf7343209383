/*
 * A game's results screen (GameStatsResultsViewModel).
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    public partial class GameStatsResultsControl : UserControl
    {
        public GameStatsResultsControl()
        {
            // Loads the control's XAML. Named elements are usable only afterwards.
            InitializeComponent();
        }
    }
}
