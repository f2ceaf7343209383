/*
 * A session's results screen (GameSessionResultsViewModel).
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    public partial class GameSessionResultsControl : UserControl
    {
        public GameSessionResultsControl()
        {
            // Loads the control's XAML. Its named elements exist only after this call.
            InitializeComponent();
        }
    }
}
