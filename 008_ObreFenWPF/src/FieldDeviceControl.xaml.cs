/*
 * The field device settings dialog (FieldDeviceViewModel).
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    public partial class FieldDeviceControl : UserControl
    {
        public FieldDeviceControl()
        {
            InitializeComponent();
        }
    }
}
