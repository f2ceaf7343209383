/*
 * Code-behind for a PDF report view. The parameterless constructor only loads the XAML; the other
 * also sets the given data context.
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    /// <summary>
    /// Interaction logic for SessionPlayersPdfView.xaml
    /// </summary>
    public partial class SessionPlayersPdfView : UserControl
    {
        public SessionPlayersPdfView()
        {
            InitializeComponent();
        }

        public SessionPlayersPdfView(object dataContext)
        {
            InitializeComponent();
            DataContext = dataContext;
        }
    }
}
