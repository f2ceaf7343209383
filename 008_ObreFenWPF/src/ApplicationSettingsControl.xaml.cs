/*
 * The application settings screen (ApplicationSettingsViewModel).
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    public partial class ApplicationSettingsControl : UserControl
    {
        public ApplicationSettingsControl()
        {
            // Builds the control from its XAML markup, and the code-behind adds no logic of its
            // own.
            InitializeComponent();
        }
    }
}
