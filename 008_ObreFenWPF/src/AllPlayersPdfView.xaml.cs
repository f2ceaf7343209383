/*
 * A PDF page with a game's player table (AllPlayersPdfViewModel).
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    public partial class AllPlayersPdfView : UserControl
    {
        public AllPlayersPdfView()
        {
            InitializeComponent();
        }

        public AllPlayersPdfView(object dataContext)
        {
            InitializeComponent();
            DataContext = dataContext;
        }
    }
}
