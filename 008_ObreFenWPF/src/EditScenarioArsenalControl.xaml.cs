/*
 * Code-behind for the scenario arsenal editor view; its constructor only loads the XAML-defined
 * layout.
 */
using System.Windows.Controls;

namespace ObreFen.WPF;

/// <summary>
/// Interaction logic for EditScenarioArsenalControl.xaml
/// </summary>
public partial class EditScenarioArsenalControl : UserControl
{
    public EditScenarioArsenalControl()
    {
        InitializeComponent();
    }

    private void WeaponListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }
}
