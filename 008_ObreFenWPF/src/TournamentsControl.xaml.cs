using System.Windows.Controls;

namespace ObreFen.WPF;

/// <summary>
/// Interaction logic for TournamentsControl.xaml
/// </summary>
public partial class TournamentsControl : UserControl
{
    public TournamentsControl()
    {
        InitializeComponent();
    }
}
