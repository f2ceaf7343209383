/*
 * Game history view that forwards user actions to its GameHistoryViewModel: changing the range
 * slider reloads the statistics, and double-clicking a selected grid row runs the open-stats
 * command.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObreFen.WPF
{
    /// <summary>
    /// Interaction logic for GameHistoryControl.xaml
    /// </summary>
    public partial class GameHistoryControl : UserControl
    {
        private Task _loadTask = Task.CompletedTask;

        public GameHistoryControl()
        {
            InitializeComponent();
        }

        private async void RangeSlider_RangeChanged(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as GameHistoryViewModel;
            if (vm == null)
                return;

            _loadTask = LoadAfterAsync(_loadTask, vm);
            await _loadTask;
        }

        private static async Task LoadAfterAsync(Task previous, GameHistoryViewModel vm)
        {
            try { await previous; } catch { }
            await vm.LoadStats();
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var dataGrid = sender as DataGrid;

            // SelectedIndex is -1 when no row is selected, e.g. after a double-click on an empty
            // area, and that case is ignored.
            if (dataGrid?.SelectedIndex < 0)
            {
                return;
            }

            var vm = this.DataContext as GameHistoryViewModel;
            if (vm != null)
                vm.OpenStatsCommand.Execute(null);
        }
    }
}
