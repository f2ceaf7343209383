/*
 * Keeps the running statistics of one game and indexes each device's statistics by MAC address, by
 * player ID, by team, and in one overall list kept in rating order. The public constructor
 * registers the starting devices and creates the processor with lookup callbacks into these
 * indexes. It subscribes to the processor's extra updates and only then starts every device's read
 * task under one shared cancellation token. Each update produced from SubmitEvent passes through
 * achievement processing, the device's own statistics, a re-sort when rate points change, and
 * finally EventNotification. CreateStatistic instead builds a header-only record with no
 * processor.
 */
using ObreFen.Common;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.NetworkInformation;
using System.Linq;

namespace ObreFen.Server.Statistic
{
    class GameStatistic : IGameEventHub
    {
        private readonly CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Each statistics object appears once here, once in its team list and once in the overall
        /// list, but at most once in the player map.
        /// </summary>
        private readonly Dictionary<PhysicalAddress, IDeviceGameStatistic> _deviceStatsByDeviceId = new Dictionary<PhysicalAddress, IDeviceGameStatistic>();
        /// <summary>
        /// The first device registered for a player ID wins; later devices with the same ID cannot
        /// be reached by player ID.
        /// </summary>
        private readonly Dictionary<ushort, IDeviceGameStatistic> _deviceStatsByPlayerId = new Dictionary<ushort, IDeviceGameStatistic>();
        private readonly Dictionary<TeamValue, List<IDeviceGameStatistic>> _deviceStatsByTeam = new Dictionary<TeamValue, List<IDeviceGameStatistic>>();
        /// <summary>
        /// The order of this list is the ranking; GetDevicePlace reads positions from it and from
        /// the team lists.
        /// </summary>
        private readonly List<IDeviceGameStatistic> _deviceStats = new List<IDeviceGameStatistic>();
        private readonly object _statsListLock = new object();

        private readonly Dictionary<ObreFen.Common.GameEventType, int> _eventPoints;
        private readonly InGameAchievementController _achievementController;
        private readonly StartGameParameters _parameters;
        private GameStatisticProcessor _processor;

        private DeviceRatingComparer _comparer = new DeviceRatingComparer();

        /// <summary>
        /// Devices are filled before the processor is created because the processor is handed
        /// GetDeviceStats and GetCapturedDeviceStats, which read these indexes.
        /// </summary>
        public GameStatistic(DateTime startTime, StartGameParameters parameters, IList<IPlayableDevice> devices, ILog log)
        {
            GameId = Guid.NewGuid();
            StartTime = startTime;
            Scenario = parameters.Scenario;
            Duration = parameters.GameDuration;
            TeamMask = parameters.TeamMask;
            _parameters = parameters;

            _achievementController = new InGameAchievementController();
            _cancellationTokenSource = new CancellationTokenSource();

            FillDevices(devices);

            _processor = GameStatisticProcessor.Create(parameters, startTime, GetDeviceStats, GetCapturedDeviceStats, log);
            // Subscribed before the read tasks start.
            _processor.KeepDeviceUpdate += OnProcessorKeepDeviceUpdate;

            RunReadStats();
        }

        /// <summary>
        /// Used only by CreateStatistic; the processor, achievement controller, token source and
        /// parameters stay null, and the device collections start empty.
        /// </summary>
        private GameStatistic(Guid gameId, DateTime startTime, uint durationSeconds, uint recordsCount)
        {
            GameId = gameId;
            StartTime = startTime;
            Duration = TimeSpan.FromSeconds(durationSeconds);
            RecordsCount = recordsCount;
        }

        public Guid GameId { get; }
        public DateTime StartTime { get; private set; }
        public DateTime? EndTime { get; private set; }
        public TimeSpan Duration { get; private set; }
        public IScenarioDataContract Scenario { get; private set; }
        public TeamMask TeamMask { get; private set; }
        public uint RecordsCount { get; private set; }
        public bool IsGameFinished => EndTime.HasValue;

        public IDeviceGameStatistic AddDevice(IPlayableDevice device)
        {
            lock (_statsListLock)
            {
                // A device already known by its MAC returns its existing statistics instead of
                // creating a second entry.
                if (_deviceStatsByDeviceId.ContainsKey(device.MacAddress))
                    return _deviceStatsByDeviceId[device.MacAddress];

                var newStats = new DeviceGameStatistic(device, GameId, StartTime, GetDevicePlace, GetTeamRatePonts, this);
                _deviceStatsByDeviceId.Add(device.MacAddress, newStats);
                _achievementController.AddTeamDevice(newStats.TeamColor);

                ushort playerId = device.GetCurrentPlayerId();
                if (!_deviceStatsByPlayerId.ContainsKey(playerId))
                    _deviceStatsByPlayerId.Add(playerId, newStats);
                if (!_deviceStatsByTeam.ContainsKey(newStats.TeamColor))
                    _deviceStatsByTeam.Add(newStats.TeamColor, new List<IDeviceGameStatistic>());
                _deviceStatsByTeam[newStats.TeamColor].Add(newStats);
                _deviceStats.Add(newStats);

                // A device added mid-game starts reading at once, under the same token as the
                // others.
                newStats.RunReadStatisticTask(_cancellationTokenSource.Token);

                return newStats;
            }
        }

        private IList<IDeviceGameStatistic> FillDevices(IList<IPlayableDevice> devices)
        {
            lock (_statsListLock)
            {
                foreach (var device in devices)
                {
                    var newStats = new DeviceGameStatistic(device, GameId, StartTime, GetDevicePlace, GetTeamRatePonts, this);
                    // Dictionary.Add throws ArgumentException if the input list repeats a MAC
                    // address.
                    _deviceStatsByDeviceId.Add(device.MacAddress, newStats);
                    _achievementController.AddTeamDevice(newStats.TeamColor);

                    ushort playerId = device.GetCurrentPlayerId();
                    if (!_deviceStatsByPlayerId.ContainsKey(playerId))
                        _deviceStatsByPlayerId.Add(playerId, newStats);
                    if (!_deviceStatsByTeam.ContainsKey(newStats.TeamColor))
                        _deviceStatsByTeam.Add(newStats.TeamColor, new List<IDeviceGameStatistic>());
                    _deviceStatsByTeam[newStats.TeamColor].Add(newStats);
                    _deviceStats.Add(newStats);
                }

                return _deviceStats;
            }
        }

        private void RunReadStats()
        {
            lock (_statsListLock)
            {
                foreach (var stats in _deviceStats)
                    stats.RunReadStatisticTask(_cancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Moves an existing statistics object to the new device's MAC, while the player ID and
        /// team indexes keep pointing at the same object; returns false if the old MAC is unknown.
        /// </summary>
        public bool ReplaceDevice(PhysicalAddress oldDeviceId, IPlayableDevice device)
        {
            lock (_statsListLock)
            {
                if (!_deviceStatsByDeviceId.ContainsKey(oldDeviceId))
                    return false;

                var stats = _deviceStatsByDeviceId[oldDeviceId];
                stats.ReplaceDevice(device);

                _deviceStatsByDeviceId.Remove(oldDeviceId);
                // Throws if the new MAC is already registered.
                _deviceStatsByDeviceId.Add(device.MacAddress, stats);

                return true;
            }
        }

        public void SetEndGame()
        {
            // Records the end time in UTC; the processor is null for loaded records, hence the
            // conditional call.
            EndTime = DateTime.UtcNow;
            _processor?.SetEndGame();
        }

        public void StopReadGameStatistic()
        {
            // Cancels the one token shared by all device read tasks.
            _cancellationTokenSource.Cancel();
        }

        public IGameEventHub GetEventHub()
        {
            return this;
        }

        public static GameStatistic CreateStatistic(ByteBuffer buff)
        {
            var id = new Guid(buff.GetBytes<Guid>());
            // The start time is a signed count of seconds from 2000-03-01, so 86400 gives
            // 2000-03-02.
            var startTime = new DateTime(2000, 3, 1).AddSeconds(buff.GetInt32());
            var duration = buff.GetUInt32();
            var recordsCount = buff.GetUInt32();
            return new GameStatistic(id, startTime, duration, recordsCount);
        }


        public override string ToString()
        {
            string gameState = EndTime.HasValue ? "Finished" : "In Progress";
            string ifFinished = EndTime.HasValue ? $", finished: {EndTime:g}" : "";
            return $"Game {gameState}, started: {StartTime:g}{ifFinished}, players: {_deviceStatsByDeviceId.Count}";
        }

        /// <summary>
        /// Places are 1-based positions in the rating-sorted lists, so the device at index 0 of its
        /// team list is first in its team. Throws if the MAC is unknown.
        /// </summary>
        private (byte placeInTeam, byte place) GetDevicePlace(TeamValue teamColor, PhysicalAddress deviceId)
        {
            lock (_statsListLock)
            {
                var gameStats = _deviceStatsByDeviceId[deviceId];
                byte placeInGame = (byte)(_deviceStats.IndexOf(gameStats) + 1);
                byte placeInTeam = (byte)(_deviceStatsByTeam[teamColor].IndexOf(gameStats) + 1);
                return (placeInTeam, placeInGame);
            }
        }

        private Dictionary<TeamValue, int> GetTeamRatePonts()
        {
            // Every team from the start parameters begins at 0, so a team with no devices still
            // appears. Each team with devices is then overwritten with its sum, so devices with 10
            // and 5 points give 15.
            Dictionary<TeamValue, int> result = _parameters.TeamStartParameters.ToDictionary(k => k.TeamColor, v => 0);
            foreach (var teamRatePoint in _deviceStatsByTeam.ToDictionary(k => k.Key, v => v.Value.Sum(x => x.RatePoints)))
                result[teamRatePoint.Key] = teamRatePoint.Value;
            return result;
        }

        public event Action<IDeviceStatisticUpdateContract> EventNotification;

        private void RaiseHubEvent(IList<DeviceStatisticUpdate> updates)
        {
            if (updates == null) return;

            foreach (var update in updates)
                RaiseHubEvent(update);
        }

        private void RaiseHubEvent(DeviceStatisticUpdate update)
        {
            // Achievements are evaluated before the update reaches the device's statistics.
            _achievementController.ProcessAchievements(update);
            // Throws if the update's device MAC is not registered.
            _deviceStatsByDeviceId[update.DeviceId].SubmitUpdate(update);

            // Re-sorts only when points change. List.Sort is not stable, so devices with equal
            // points may swap places.
            if (update.RatePoints != 0)
            {
                lock (_statsListLock)
                {
                    _deviceStats.Sort(_comparer);
                    // Only the update's own team list is re-sorted.
                    _deviceStatsByTeam[update.PlayerTeamColor].Sort(_comparer);
                }
            }

            EventNotification?.Invoke(update);
        }

        public void SubmitEvent(IDeviceEvent deviceEvent, ushort playerId, TeamValue playerTeamColor)
        {
            // Without a processor, as in loaded records, the event is dropped after signalling a
            // breakpoint to an attached debugger.
            if (_processor == null)
            {
                System.Diagnostics.Debugger.Break();
                return;
            }

            var updates = _processor.SubmitEvent(deviceEvent, playerId, playerTeamColor);
            RaiseHubEvent(updates);
        }

        /// <summary>
        /// Updates the processor raises on its own take the same path as those from SubmitEvent.
        /// </summary>
        private void OnProcessorKeepDeviceUpdate(DeviceStatisticUpdate update)
        {
            RaiseHubEvent(update);
        }

        private IDeviceGameStatistic GetDeviceStats(ushort playerId)
        {
            lock (_statsListLock)
            {
                // Unknown player IDs give null.
                if (!_deviceStatsByPlayerId.ContainsKey(playerId))
                    return null;

                return _deviceStatsByPlayerId[playerId];
            }
        }

        private IDeviceGameStatistic GetCapturedDeviceStats(ushort playerId)
        {
            lock (_statsListLock)
            {
                // An unregistered player ID gives null without searching. Otherwise the result is
                // the first device in rating order whose captured device player ID matches, or
                // null if none does.
                if (!_deviceStatsByPlayerId.ContainsKey(playerId))
                    return null;

                return _deviceStats.FirstOrDefault(x => x.CapturedDevicePlayerId == playerId);
            }
        }
    }

    class DeviceRatingComparer : IComparer<IDeviceGameStatistic>
    {
        /// <summary>
        /// Higher rate points sort first, so 30 against 20 returns -1.
        /// </summary>
        public int Compare(IDeviceGameStatistic x, IDeviceGameStatistic y)
        {
            if (x.RatePoints > y.RatePoints)
                return -1;
            if (x.RatePoints < y.RatePoints)
                return 1;
            return 0;
        }
    }
}
