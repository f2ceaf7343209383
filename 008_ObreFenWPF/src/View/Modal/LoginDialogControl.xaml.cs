/*
 * Code-behind of a modal dialog shown by ModalController; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    public partial class LoginDialogControl : UserControl
    {
        public LoginDialogControl()
        {
            InitializeComponent();
        }
    }
}
