using System.Windows.Controls;

namespace ObreFen.WPF
{
    /// <summary>
    /// Interaction logic for EnvironmentSoundsControl.xaml
    /// </summary>
    public partial class EnvironmentSoundsControl : UserControl
    {
        public EnvironmentSoundsControl()
        {
            InitializeComponent();
        }
    }
}
