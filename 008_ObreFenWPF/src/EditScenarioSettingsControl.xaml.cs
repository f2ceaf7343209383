/*
 * Code-behind for the scenario settings editor view; its constructor only loads the XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObreFen.WPF
{
    /// <summary>
    /// Interaction logic for EditScenarioSettingsControl.xaml
    /// </summary>
    public partial class EditScenarioSettingsControl : UserControl
    {
        public EditScenarioSettingsControl()
        {
            InitializeComponent();
        }

        private void EditScenarioDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
