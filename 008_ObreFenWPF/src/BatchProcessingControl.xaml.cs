/*
 * The batch processing dialog (BatchProcessingViewModel).
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    public partial class BatchProcessingControl : UserControl
    {
        public BatchProcessingControl()
        {
            // Loads the control's XAML layout; without this call none of the dialog's elements
            // exist.
            InitializeComponent();
        }
    }
}
