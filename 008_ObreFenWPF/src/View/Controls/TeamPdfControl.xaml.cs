/*
 * Code-behind for the team PDF view; it only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObreFen.WPF.View.Controls
{
    /// <summary>
    /// Interaction logic for TeamPdfControl.xaml
    /// </summary>
    public partial class TeamPdfControl : UserControl
    {
        public TeamPdfControl()
        {
            InitializeComponent();
        }

    }
}
