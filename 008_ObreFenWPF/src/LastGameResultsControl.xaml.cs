/*
 * Code-behind that passes table events to the LastGameResultsViewModel found in DataContext: a
 * range change awaits a stats reload, and a row double-click runs the open-statistics command.
 * Each handler returns quietly when DataContext is another type.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObreFen.WPF.ViewModel;
namespace ObreFen.WPF
{
    public partial class LastGameResultsControl : UserControl
    {
        private Task _loadTask = Task.CompletedTask;

        public LastGameResultsControl()
        {
            InitializeComponent();
        }

        private async void RangeSlider_RangeChanged(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as LastGameResultsViewModel;
            if (viewModel == null) return;
            _loadTask = LoadAfterAsync(_loadTask, viewModel);
            await _loadTask;
        }

        private static async Task LoadAfterAsync(Task previous, LastGameResultsViewModel viewModel)
        {
            try { await previous; } catch { }
            await viewModel.LoadStats();
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // With no row selected the index is -1, so nothing opens.
            if ((sender as DataGrid)?.SelectedIndex < 0) return;

            var viewModel = DataContext as LastGameResultsViewModel;
            viewModel?.OpenStatsCommand.Execute(null);
        }
    }
}
