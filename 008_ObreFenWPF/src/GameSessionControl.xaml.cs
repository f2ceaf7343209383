/*
 * The game session hub (GameSessionViewModel).
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    public partial class GameSessionControl : UserControl
    {
        public GameSessionControl()
        {
            InitializeComponent();
        }
    }
}
