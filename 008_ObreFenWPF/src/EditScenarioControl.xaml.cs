/*
 * Code-behind for the scenario editor view; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace ObreFen.WPF;

/// <summary>
/// Interaction logic for EditScenarioControl.xaml
/// </summary>
public partial class EditScenarioControl : UserControl
{
    public EditScenarioControl()
    {
        InitializeComponent();
    }
}
