using System.Windows;
using System.Windows.Controls;

namespace ObreFen.WPF;

/// <summary>
/// Interaction logic for PlayerEditControl.xaml
/// </summary>
public partial class PlayerEditControl : UserControl
{
    public PlayerEditControl()
    {
        InitializeComponent();
    }
}
