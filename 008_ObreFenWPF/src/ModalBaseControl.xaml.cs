/*
 * Code-behind for the modal host user control; it only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObreFen.WPF
{
    /// <summary>
    /// Interaction logic for ModalBaseControl.xaml
    /// </summary>
    public partial class ModalBaseControl : UserControl
    {
        public ModalBaseControl()
        {
            InitializeComponent();
        }
    }
}
