/*
 * Supplies the data for a player PDF report: a game-results model and the player statistics to
 * print.
 */
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;
using ObreFen.WPF.ViewModel;

namespace ObreFen.WPF
{
    public class OfflinePlayersPdfViewModel : PdfReportBaseViewModel
    {
        private GameStatsResultsViewModel _gameStatsResultsViewModel;
        private IEnumerable<IDeviceGameStatisticDataContract> _playersStats;

        public OfflinePlayersPdfViewModel()
        {
            // Without arguments, a fresh results model is created and at most its first ten
            // players are used; Take is lazy, so the list is read when the report enumerates it.
            _gameStatsResultsViewModel = new GameStatsResultsViewModel();
            _playersStats = _gameStatsResultsViewModel.PlayersStats.Take(10);
        }

        public OfflinePlayersPdfViewModel(GameStatsResultsViewModel gameStatsResultsViewModel, IEnumerable<IDeviceGameStatisticDataContract> playersStats)
        {
            _gameStatsResultsViewModel = gameStatsResultsViewModel;
            _playersStats = playersStats;
            // Reports built from given data hide the game-duration title.
            GameDurationTitleVisible = false;
        }

        public GameStatsResultsViewModel GameStatsResultsViewModel
        {
            get => _gameStatsResultsViewModel;
            set => SetField(ref _gameStatsResultsViewModel, value);
        }

        public IEnumerable<IDeviceGameStatisticDataContract> PlayersStats
        {
            get => _playersStats;
            set => SetField(ref _playersStats, value);
        }

        public string SessionDurationDisplay { get; }
    }
}
