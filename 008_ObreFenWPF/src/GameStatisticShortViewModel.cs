/*
 * Wraps a short game statistic record for display in a list. Most values are copied at
 * construction, with start and finish times converted to local time, while ScenarioTypeName and
 * PlayersCount read through to the wrapped record on each access. Display properties turn times
 * and duration into strings and show a dash for offline games or games without a finish time. The
 * session view model passed in is exposed both as GameSession and as GameSessionViewModel.
 */
using System;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class GameStatisticShortViewModel : BaseViewModel, IGameStatisticDataShortContract
    {
        private readonly IGameStatisticDataShortContract _historicalGameStatistic;
        private TimeSpan _gameDuration;
        private DateTime? _gameFinishTime;
        private bool _isGroupExpanded;

        public GameStatisticShortViewModel(IGameStatisticDataShortContract gameStatistic, GameSessionStatisticViewModel gameSessionStatisticViewModel)
        {
            _historicalGameStatistic = gameStatistic;

            Id = gameStatistic.Id;
            GameId = gameStatistic.GameId;
            IsOffline = gameStatistic.IsOffline;
            _gameDuration = gameStatistic.GameDuration;
            // ToLocalTime treats values of unspecified kind as UTC and leaves values already
            // marked local unchanged.
            GameStartTime = gameStatistic.GameStartTime.ToLocalTime();
            _gameFinishTime = gameStatistic.GameFinishTime?.ToLocalTime();

            ScenarioName = gameStatistic.ScenarioName;
            HasFieldDevices = gameStatistic.HasFieldDevices;

            TeamsCount = gameStatistic.TeamsCount;
            TeamsColors = gameStatistic.TeamsColors;
            LeaderTeamColor = gameStatistic.LeaderTeamColor;
            LastGameServerExportTime = gameStatistic.LastGameServerExportTime;

            GameSession = gameSessionStatisticViewModel;
            GameSessionViewModel = gameSessionStatisticViewModel;
        }

        public int Id { get; }
        public bool HasFieldDevices { get; }
        public Guid GameId { get; private set; }
        public bool IsOffline { get; private set; }

        public TimeSpan GameDuration
        {
            get
            {
                // Without a finish time the stored duration is used; otherwise the duration is
                // recomputed from the local start and finish times and passed to Truncate with one
                // second's tick count.
                if (!GameFinishTime.HasValue)
                {
                    return _gameDuration;
                }

                var gameSpan = GameFinishTime.Value - GameStartTime;
                return gameSpan.Truncate(TimeSpan.TicksPerSecond);
            }
        }

        public DateTime? GameFinishTime => _gameFinishTime;
        public DateTime GameStartTime { get; private set; }

        public string GameStartDateDisplay => GameStartTime.ToString("dd.MM.yyyy");

        public string GameStartTimeDisplay => IsOffline
            ? "-"
            : GameStartTime.ToString("HH:mm:ss");

        public string GameFinishTimeDisplay => IsOffline
            ? "-"
            : GameFinishTime != null
                ? GameFinishTime.Value.ToString("HH:mm:ss")
                : "-";

        public string GameDurationDisplay
        {
            get
            {
                // Offline games and games with no finish time show a dash even though GameDuration
                // has a value.
                if (IsOffline || GameFinishTime == null)
                {
                    return "-";
                }

                var durationTruncate = GameDuration;

                // Subtracts the millisecond component before formatting, so 00:10:05.400 becomes
                // 00:10:05; TimeSpan.ToString prints days only when they are nonzero.
                return durationTruncate.Add(TimeSpan.FromMilliseconds(durationTruncate.Milliseconds * -1)).ToString();
            }
        }

        public string ScenarioName { get; private set; }
        public string ScenarioTypeName => _historicalGameStatistic.ScenarioTypeName;
        public TeamValue LeaderTeamColor { get; private set; }

        public DateTime? LastGameServerExportTime { get; private set; }
        public string LastGameServerExportTimeString => LastGameServerExportTime?.ToString("dd.MM.yyyy HH:mm:ss");
        /// <summary>
        /// True once any export time is recorded; the export time string is null otherwise.
        /// </summary>
        public bool IsExportedToGameServer => LastGameServerExportTime != null;

        public int PlayersCount => _historicalGameStatistic.PlayersCount;

        public TeamValue[] TeamsColors { get; private set; }
        public int TeamsCount { get; private set; }

        public bool IsGroupExpanded
        {
            get => _isGroupExpanded;
            set => SetField(ref _isGroupExpanded, value);
        }

        public IGameSessionStatisticDataContract GameSession { get; }

        public GameSessionStatisticViewModel GameSessionViewModel { get; set; }
    }
}
