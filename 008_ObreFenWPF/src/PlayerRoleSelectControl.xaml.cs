/*
 * The dialog that picks a player's role (PlayerRoleSelectViewModel).
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    public partial class PlayerRoleSelectControl : UserControl
    {
        public PlayerRoleSelectControl()
        {
            InitializeComponent();
        }
    }
}
