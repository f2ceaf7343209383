/*
 * Code-behind for the editable team menu control; it only loads the XAML layout.
 */
using ObreFen.WPF.Common;
using System.Windows;
using System.Windows.Controls;

namespace ObreFen.WPF.View.Controls
{
    /// <summary>
    /// Interaction logic for EditableMenuTeamControl.xaml
    /// </summary>
    public partial class EditableMenuTeamControl : UserControl
    {
        public EditableMenuTeamControl()
        {
            InitializeComponent();
        }
    }
}
