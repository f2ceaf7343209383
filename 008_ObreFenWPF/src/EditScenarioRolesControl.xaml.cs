/*
 * Code-behind for the scenario roles editor view; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace ObreFen.WPF;

/// <summary>
/// Interaction logic for EditScenarioRolesControl.xaml
/// </summary>
public partial class EditScenarioRolesControl : UserControl
{
    public EditScenarioRolesControl()
    {
        InitializeComponent();
    }
}
