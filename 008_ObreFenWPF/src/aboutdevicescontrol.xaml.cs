using System.Windows.Controls;

namespace ObreFen.WPF
{
    /// <summary>
    /// Interaction logic for AboutDevicesControl.xaml
    /// </summary>
    public partial class AboutDevicesControl
    {
        public AboutDevicesControl()
        {
            InitializeComponent();
        }
    }
}
