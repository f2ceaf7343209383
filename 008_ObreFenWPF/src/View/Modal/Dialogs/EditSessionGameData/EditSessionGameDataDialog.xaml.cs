/*
 * Builds the session game data edit dialog from its XAML; the code-behind adds nothing beyond
 * InitializeComponent.
 */
using ObreFen.WPF.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace ObreFen.WPF.View.Modal.Dialogs.EditSessionGameData
{
    /// <summary>
    /// Interaction logic for EditSessionGameDataDialog.xaml
    /// </summary>
    public partial class EditSessionGameDataDialog : UserControl
    {
        public EditSessionGameDataDialog()
        {
            InitializeComponent();
        }

    }
}
