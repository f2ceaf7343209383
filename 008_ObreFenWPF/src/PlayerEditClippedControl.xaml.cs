using System.Windows.Controls;

namespace ObreFen.WPF;

/// <summary>
/// Interaction logic for PlayerEditClippedControl.xaml
/// </summary>
public partial class PlayerEditClippedControl : UserControl
{
    public PlayerEditClippedControl()
    {
        InitializeComponent();
    }
}
