/*
 * Holds the statistics of one play session for display: its identity, local start and finish
 * times, an offline flag, its games and per-player summaries. Created through Create, the private
 * constructor wraps each game statistic in a GameStatisticViewModel, and Initialize then selects
 * the first game, fetches per-device results from the service and merges them by nickname. The
 * summaries decide PlayersCount and Winner. The public constructor fills only the time, offline
 * and games-count members. Sessions order by start time through both CompareTo overloads.
 */
namespace ObreFen.WPF
{
    using ObreFen.Common;
    using ObreFen.Service;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Data;

    public class GameSessionStatisticViewModel : BaseViewModel, IGameSessionStatisticDataContract, IComparable<GameSessionStatisticViewModel>, IComparable
    {
        /// <summary>
        /// Only FillSummaryStats reads it; the public constructor leaves it unset.
        /// </summary>
        private readonly IObreFenService _service;

        private ICollectionView _summaryStatsView;
        private WpfObservableRangeCollection<DeviceSummaryStatisticViewModel> _deviceSummaryStatistics;
        private WpfObservableRangeCollection<IGameStatisticDataContract> _gameStatistics;
        private IGameStatisticDataContract _selectedGameStats;

        /// <summary>
        /// Builds the game list but loads no device results, so Create must follow it with
        /// Initialize.
        /// </summary>
        private GameSessionStatisticViewModel(IGameSessionStatisticDataContract sessionStatistic, IObreFenService service)
        {
            _service = service;
            _gameStatistics = new WpfObservableRangeCollection<IGameStatisticDataContract>();

            foreach (var gameStatistics in sessionStatistic.GameStatistics)
            {
                var gameStatistic = new GameStatisticViewModel(gameStatistics, this);
                _gameStatistics.Add(gameStatistic);
            }

            Id = sessionStatistic.Id;

            SessionStartTime = sessionStatistic.SessionStartTime.ToLocalTime();
            // Falls back from the session finish to the latest game finish, then to the start
            // time. Max skips null finishes and gives null for no games, so a session with neither
            // finish ends up with zero duration rather than a missing value.
            SessionFinishTime = (sessionStatistic.SessionFinishTime
                                 ?? sessionStatistic.GameStatistics.Max(x => x.GameFinishTime)
                                 ?? sessionStatistic.SessionStartTime).ToLocalTime();

            IsOffline = sessionStatistic.IsOffline;
        }

        /// <summary>
        /// Runs Initialize before returning, so callers never see an instance without summaries or
        /// a winner.
        /// </summary>
        public static async Task<GameSessionStatisticViewModel> Create(IGameSessionStatisticDataContract sessionStatistic, IObreFenService service)
        {
            var model = new GameSessionStatisticViewModel(sessionStatistic, service);
            await model.Initialize();

            return model;
        }

        /// <summary>
        /// FillSummaryStats replaces the summary collection, so the default view must be taken
        /// afterwards or it would track the old collection.
        /// </summary>
        public async Task Initialize()
        {
            SelectedGameStats = _gameStatistics.FirstOrDefault();
            GamesCount = _gameStatistics.Count;
            await this.FillSummaryStats();
            _summaryStatsView = CollectionViewSource.GetDefaultView(this.DeviceSummaryStatistics);
        }

        /// <summary>
        /// Takes the games count from the caller and builds no game list or summaries, so the
        /// summary and player members stay unset here.
        /// </summary>
        public GameSessionStatisticViewModel(IGameSessionStatisticDataContract sessionStatistic, int gamesCount)
        {
            Id = sessionStatistic.Id;

            SessionStartTime = sessionStatistic.SessionStartTime.ToLocalTime();
            SessionFinishTime = (sessionStatistic.SessionFinishTime
                                 ?? sessionStatistic.GameStatistics.Max(x => x.GameFinishTime)
                                 ?? sessionStatistic.SessionStartTime).ToLocalTime();

            IsOffline = sessionStatistic.IsOffline;
            GamesCount = gamesCount;
        }

        public int Id { get; }

        public bool IsOffline { get; }
        public DateTime SessionStartTime { get; }
        public DateTime? SessionFinishTime { get; }

        public string SessionStartDateDisplay
        {
            get
            {
                return SessionStartTime.ToString("dd.MM.yyyy");
            }
        }

        public string SessionStartTimeDisplay
        {
            get
            {
                // Offline sessions show a dash for the time, although the date property still
                // shows their date.
                if (!IsOffline)
                {
                    return SessionStartTime.ToString("HH:mm:ss");
                }

                return "-";
            }
        }

        public string SessionFinishTimeDisplay
        {
            get
            {
                if (!IsOffline)
                {
                    if (SessionFinishTime.HasValue)
                    {
                        return SessionFinishTime.Value.ToString("HH:mm:ss");
                    }
                }

                return "-";
            }
        }

        public string SessionDurationDisplay
        {
            get
            {
                // Offline sessions and sessions without a finish time show a dash instead of a
                // duration.
                if (IsOffline || !SessionFinishTime.HasValue)
                {
                    return "-";
                }

                var duration = (SessionFinishTime.Value - SessionStartTime);
                // Removes the millisecond component before formatting, so a duration of
                // 00:45:12.300 displays as 00:45:12.
                duration = duration.Add(TimeSpan.FromMilliseconds(duration.Milliseconds *(-1)));

                return duration.ToString();
            }
        }

        public int GamesCount { get; private set; }

        public int PlayersCount
        {
            get
            {
                // Counts merged players, not devices, so two devices under one nickname count
                // once.
                return _deviceSummaryStatistics.Count;
            }
        }

        public WpfObservableRangeCollection<DeviceSummaryStatisticViewModel> DeviceSummaryStatistics
        {
            get { return _deviceSummaryStatistics; }
        }

        public System.Collections.Generic.IEnumerable<IGameStatisticDataContract> GameStatistics
        {
            get { return _gameStatistics; }
        }

        public IGameStatisticDataContract SelectedGameStats
        {
            get
            {
                return _selectedGameStats;
            }

            set
            {
                SetField(ref _selectedGameStats, value);
            }
        }

        public DeviceSummaryStatisticViewModel Winner { get; private set; }

        private async Task FillSummaryStats()
        {
            // A new collection on each call, so earlier results are never mixed in.
            _deviceSummaryStatistics = new WpfObservableRangeCollection<DeviceSummaryStatisticViewModel>();
            var deviceStats = await _service.GetSessionDevicesStatistic(Id);
            foreach (var deviceStatistic in deviceStats)
            {
                // A registered player's nickname takes priority over the in-game nickname. This
                // key is matched against each summary's PlayerGameNickName to merge results from
                // several devices.
                var playerNickName = deviceStatistic.Player != null ? deviceStatistic.Player.NickName : deviceStatistic.PlayerGameNickName;
                if (_deviceSummaryStatistics.Count(x => x.PlayerGameNickName == playerNickName) == 0)
                {
                    _deviceSummaryStatistics.Add(new DeviceSummaryStatisticViewModel(deviceStatistic));
                }
                else
                {
                    var playerStatisticVM = _deviceSummaryStatistics.FirstOrDefault(x => x.PlayerGameNickName == playerNickName);
                    // Adds this device's results to the existing player summary instead of
                    // creating a second entry.
                    playerStatisticVM.SubmitDeviceStats(deviceStatistic);
                }
            }

            // With no device results Winner stays null. On a tie in RatePoints, the player added
            // first wins.
            if(_deviceSummaryStatistics.Any())
            {
                var maxRate = _deviceSummaryStatistics.Max(x => x.RatePoints);
                Winner = _deviceSummaryStatistics.FirstOrDefault(x => x.RatePoints == maxRate);
            }
        }

        /// <summary>
        /// Orders by start time alone, so two sessions starting at the same moment compare equal
        /// whatever their other values.
        /// </summary>
        public int CompareTo(GameSessionStatisticViewModel other)
        {
            if (this.SessionStartTime == other.SessionStartTime)
            {
                return 0;
            }

            if (this.SessionStartTime <= other.SessionStartTime)
            {
                return -1;
            }

            return 1;
        }

        public int CompareTo(object obj)
        {
            // Any other object, null included, compares as equal rather than throwing.
            if (!(obj is GameSessionStatisticViewModel statVm))
            {
                return 0;
            }

            return CompareTo(statVm);
        }
    }
}
