using System.Windows.Controls;

namespace ObreFen.WPF;

/// <summary>
/// Interaction logic for HighLightedDeviceListBoxControl.xaml
/// </summary>
public partial class HighLightedDeviceListBoxControl : UserControl
{
    public HighLightedDeviceListBoxControl()
    {
        InitializeComponent();
    }
}
