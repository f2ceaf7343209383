/*
 * Code-behind for the stream screen team view; it only loads the XAML layout and adds no behaviour
 * of its own.
 */
using ObreFen.WPF.Common;
using ObreFen.WPF.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace ObreFen.WPF.View.Controls
{
    /// <summary>
    /// Interaction logic for ScreenStreamTeamControl.xaml
    /// </summary>
    public partial class ScreenStreamTeamControl : UserControl
    {
        public ScreenStreamTeamControl()
        {
            InitializeComponent();
        }
    }
}
