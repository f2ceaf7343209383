/*
 * Code-behind for the scenario view; its constructor only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace ObreFen.WPF;

/// <summary>
/// Interaction logic for ScenarioControl.xaml
/// </summary>
public partial class ScenarioControl : UserControl
{
    public ScenarioControl()
    {
        InitializeComponent();
    }
}
