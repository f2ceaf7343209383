/*
 * Supplies the data for the page of a game's player table: the game-results model and the
 * players to print on the page.
 */
using System.Collections.Generic;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class AllPlayersPdfViewModel : PdfReportBaseViewModel
    {
        public AllPlayersPdfViewModel(GameStatsResultsViewModel gameStatsResultsViewModel, IEnumerable<IDeviceGameStatisticDataContract> playersStats)
        {
            GameStatsResultsViewModel = gameStatsResultsViewModel;
            PlayersStats = playersStats;
            GameDuration = gameStatsResultsViewModel.GameStatsModel?.GameDuration;
        }

        public GameStatsResultsViewModel GameStatsResultsViewModel { get; }
        public IEnumerable<IDeviceGameStatisticDataContract> PlayersStats { get; }
    }
}
