/*
 * The dialog that edits a session's fiscal data (AddFiscalStatisticViewModel).
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    public partial class AddFiscalStatisticControl : UserControl
    {
        public AddFiscalStatisticControl()
        {
            InitializeComponent();
        }
    }
}
