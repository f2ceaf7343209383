/*
 * Passes the range slider's limit-change events to the fiscal statistics view model so that moving
 * either end reloads the chart window. Each handler does nothing unless the DataContext is a
 * FiscalStatisticViewModel.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ObreFen.WPF
{
    /// <summary>
    /// Interaction logic for FiscalStatisticPeriodControl.xaml
    /// </summary>
    public partial class FiscalStatisticPeriodControl : UserControl
    {
        public FiscalStatisticPeriodControl()
        {
            InitializeComponent();
        }

        private async void RangeSlider_LowerLimitChanged(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is FiscalStatisticViewModel viewModel))
            {
                return;
            }

            // Moving the lower thumb makes the view model recompute the upper end from the
            // selected period length.
            await viewModel.LoadStatsOnLowerLimitChanged();
        }

        private async void RangeSlider_UpperLimitChanged(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is FiscalStatisticViewModel viewModel))
            {
                return;
            }

            await viewModel.LoadStatsOnUpperLimitChanged();
        }
    }
}
