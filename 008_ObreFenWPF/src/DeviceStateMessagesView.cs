using System.Windows.Controls;

namespace ObreFen.WPF
{
    /// <summary>
    /// Interaction logic for DeviceStateMessagesView.xaml
    /// </summary>
    public partial class DeviceStateMessagesView : UserControl
    {
        public DeviceStateMessagesView()
        {
            InitializeComponent();
        }
    }
}
