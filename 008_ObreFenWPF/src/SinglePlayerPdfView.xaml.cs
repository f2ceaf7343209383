/*
 * A PDF page with one player's results (SinglePlayerPdfViewModel).
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    public partial class SinglePlayerPdfView : UserControl
    {
        public SinglePlayerPdfView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// For pages built in code: the XAML loads first, then the given object becomes the
        /// DataContext that its bindings read.
        /// </summary>
        public SinglePlayerPdfView(object dataContext)
        {
            InitializeComponent();
            DataContext = dataContext;
        }
    }
}
