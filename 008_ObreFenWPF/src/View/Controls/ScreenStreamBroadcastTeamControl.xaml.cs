/*
 * Code-behind for the broadcast stream team view; it only loads the XAML layout and adds no
 * behaviour of its own.
 */
using ObreFen.WPF.Common;
using ObreFen.WPF.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace ObreFen.WPF.View.Controls
{
    /// <summary>
    /// Interaction logic for ScreenStreamBroadcastTeamControl.xaml
    /// </summary>
    public partial class ScreenStreamBroadcastTeamControl : UserControl
    {
        public ScreenStreamBroadcastTeamControl()
        {
            InitializeComponent();
        }


    }
}
