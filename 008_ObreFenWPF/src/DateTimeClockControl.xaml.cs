/*
 * Code-behind for a WPF user control that loads its markup in the constructor and exposes
 * ShowSettingsButton, a plain property that starts as true.
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    /// <summary>
    /// Interaction logic for DateTimeClockControl.xaml
    /// </summary>
    public partial class DateTimeClockControl : UserControl
    {
        public bool ShowSettingsButton { get; set; } = true;
        public DateTimeClockControl()
        {
            InitializeComponent();
        }
    }
}
