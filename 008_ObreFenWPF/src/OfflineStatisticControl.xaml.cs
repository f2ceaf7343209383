/*
 * The screen that reads offline statistics from devices (OfflineStatisticViewModel).
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    public partial class OfflineStatisticControl : UserControl
    {
        public OfflineStatisticControl()
        {
            InitializeComponent();
        }
    }
}
