/*
 * Code-behind for a PDF report view. The parameterless constructor only loads the XAML; the other
 * also sets the given data context.
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    /// <summary>
    /// Interaction logic for OfflinePlayersPdfView.xaml
    /// </summary>
    public partial class OfflinePlayersPdfView : UserControl
    {
        public OfflinePlayersPdfView()
        {
            InitializeComponent();
        }

        public OfflinePlayersPdfView(object dataContext)
        {
            InitializeComponent();
            DataContext = dataContext;
        }
    }
}
