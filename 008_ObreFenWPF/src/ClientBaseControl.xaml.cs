/*
 * The client base screen (ClientBaseViewModel).
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    public partial class ClientBaseControl : UserControl
    {
        public ClientBaseControl()
        {
            InitializeComponent();
        }
    }
}
