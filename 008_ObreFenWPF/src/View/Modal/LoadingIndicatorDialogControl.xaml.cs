/*
 * Code-behind of a modal dialog shown by ModalController; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    public partial class LoadingIndicatorDialogControl : UserControl
    {
        public LoadingIndicatorDialogControl()
        {
            InitializeComponent();
        }
    }
}
