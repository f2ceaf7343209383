/*
 * The admin screen (AdminDebugViewModel).
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    public partial class AdminDebugControl : UserControl
    {
        public AdminDebugControl()
        {
            // Loads the control's XAML markup, so its named elements exist only after this call.
            InitializeComponent();
        }
    }
}
