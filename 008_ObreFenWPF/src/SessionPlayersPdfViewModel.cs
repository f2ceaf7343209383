/*
 * Supplies the data for a session player PDF report: the session statistics model and the player
 * statistics to print.
 */
using System.Collections.Generic;
using ObreFen.Common;
using ObreFen.WPF.ViewModel;

namespace ObreFen.WPF
{
    public class SessionPlayersPdfViewModel : PdfReportBaseViewModel
    {
        private GameSessionStatisticViewModel _sessionStatsModel;
        private IEnumerable<IDeviceGameStatisticDataContract> _playersStats;

        /// <summary>
        /// Leaves both values null until the properties are set.
        /// </summary>
        public SessionPlayersPdfViewModel()
        {
        }

        public SessionPlayersPdfViewModel(GameSessionResultsViewModel sessionResultsViewModel, IEnumerable<IDeviceGameStatisticDataContract> playersStats)
        {
            // Only the session statistics model is kept from the results model; the setter raises
            // its change notice.
            SessionStatsModel = sessionResultsViewModel.SessionStatsModel;
            _playersStats = playersStats;
            GameDurationTitleVisible = false;
        }

        public GameSessionStatisticViewModel SessionStatsModel
        {
            get => _sessionStatsModel;
            set => SetField(ref _sessionStatsModel, value);
        }

        public IEnumerable<IDeviceGameStatisticDataContract> PlayersStats
        {
            get => _playersStats;
            set => SetField(ref _playersStats, value);
        }

        public string SessionDurationDisplay { get; }
    }
}
