/*
 * Code-behind for the editable team control; it only loads the XAML layout.
 */
using ObreFen.WPF.Common;
using System.Windows;
using System.Windows.Controls;

namespace ObreFen.WPF.View.Controls
{
    /// <summary>
    /// Interaction logic for EditableTeamControl.xaml
    /// </summary>
    public partial class EditableTeamControl : UserControl
    {
        public EditableTeamControl()
        {
            InitializeComponent();
        }
    }
}
