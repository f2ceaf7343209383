/*
 * Code-behind for the dynamic results view; its constructor only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    /// <summary>
    /// Interaction logic for DynamicResultsControl.xaml
    /// </summary>
    public partial class DynamicResultsControl : UserControl
    {
        public DynamicResultsControl()
        {
            InitializeComponent();
        }
    }
}
