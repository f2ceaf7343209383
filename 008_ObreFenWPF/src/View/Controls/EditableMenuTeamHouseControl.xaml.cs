/*
 * Code-behind for the editable team house menu; it only loads the XAML layout.
 */
using ObreFen.WPF.Common;
using System.Windows;
using System.Windows.Controls;

namespace ObreFen.WPF.View.Controls
{
    /// <summary>
    /// Interaction logic for EditableMenuTeamHouseControl.xaml
    /// </summary>
    public partial class EditableMenuTeamHouseControl : UserControl
    {
        public EditableMenuTeamHouseControl()
        {
            InitializeComponent();
        }
    }
}
