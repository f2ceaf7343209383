/*
 * Code-behind for the daily fiscal statistics control, whose constructor loads the XAML layout
 * defined alongside it through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObreFen.WPF
{
    /// <summary>
    /// Interaction logic for FiscalStatisticDailyControl.xaml
    /// </summary>
    public partial class FiscalStatisticDailyControl : UserControl
    {
        public FiscalStatisticDailyControl()
        {
            InitializeComponent();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }
    }
}
