/*
 * Contracts for live game statistics. IGameEventHub.SubmitEvent takes a raw device event together
 * with the player's id and team, and the hub's EventNotification carries
 * IDeviceStatisticUpdateContract updates. IDeviceGameStatistic keeps one device's running counts
 * and takes such updates through SubmitUpdate. GameStartResult and GameStopResult are success
 * results, created only through their GenerateSuccess methods.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading;

namespace ObreFen.Common
{
    /// <summary>One statistic record of a device: type, three parameters and time since game start.</summary>
    public interface IDeviceEvent
    {
        /// <summary>
        /// An offset from the start of the game, unlike the update contract's EventTime, which is a
        /// DateTime.
        /// </summary>
        TimeSpan Time { get; }
        DeviceEventType EventType { get; }
        string Description { get; }
        byte EventParam0 { get; }
        byte EventParam1 { get; }
        ushort EventParam2 { get; }
        string GetDebugData();
    }

    /// <summary>Running statistics of one device in a game (live or read back offline).</summary>
    public interface IDeviceGameStatistic : IEquatable<IDeviceGameStatistic>
    {
        PhysicalAddress DeviceId { get; }
        DeviceType DeviceType { get; }
        DeviceStateEnum DeviceState { get; }
        ushort PlayerId { get; }
        string PlayerGameNickName { get; }
        /// <summary>
        /// Unlike the other counters, this has a setter, so a statistic's team can be changed after
        /// it is created.
        /// </summary>
        TeamValue TeamColor { get; set; }
        bool IsVampireEnabled { get; }
        int AmmunitionCount { get; }
        ushort? CapturedDevicePlayerId { get; }
        DateTime CapturingStartTime { get; }
        /// <summary>
        /// Settable from outside, unlike the other scores.
        /// </summary>
        int CapturingPoints { get; set; }
        decimal Accuracy { get; }
        ushort DeathsCount { get; }
        ushort DeviceCapturingsCount { get; }
        ushort FragsCount { get; }
        ushort HitsCount { get; }
        int RatePoints { get; }
        ushort RevivalsCount { get; }
        ushort ShotsCount { get; }
        ushort TeammateKillsCount { get; }
        ushort TreatmentsCount { get; }
        ushort WoundsCount { get; }
        void SubmitUpdate(IDeviceStatisticUpdateContract update);
        void ReplaceDevice(IPlayableDeviceContract device);
        void SetDeviceCapturing(ushort devicePlayerId, DateTime startTime);
        /// <summary>
        /// Pass a CancellationToken so the caller can stop the reading task.
        /// </summary>
        void RunReadStatisticTask(CancellationToken cancellationToken);
    }

    /// <summary>One change to a device's statistics, produced from a device event.</summary>
    public interface IDeviceStatisticUpdateContract : IStatisticUpdateContract
    {
        /// <summary>
        /// An explicit default implementation: every implementer reports true when seen as an
        /// IStatisticUpdateContract, without declaring anything.
        /// </summary>
        bool IStatisticUpdateContract.IsDeviceUpdate => true;
        PhysicalAddress DeviceId { get; }
        DeviceType DeviceType { get; }
        GameEventType EventType { get; }
        DateTime EventTime { get; }
        FieldDeviceState? FieldState { get; }
        int RatePoints { get; }
        ushort PlayerId { get; }
        string PlayerName { get; }
        TeamValue PlayerTeamColor { get; }
        ushort OpponentId { get; }
        string OpponentName { get; }
        TeamValue OpponentTeamColor { get; }
        ushort ShotsCount { get; }
        ushort WoundsCount { get; }
        ushort HitsCount { get; }
        ushort DeathsCount { get; }
        ushort FragsCount { get; }
        ushort RevivalsCount { get; }
        int AmmunitionCount { get; }
        /// <summary>
        /// Signed, so a single update can carry either a loss or a gain of health points.
        /// </summary>
        short HealthPointsChanged { get; }
        ushort DeviceCapturingCount { get; }
        /// <summary>
        /// A default member that gives 1 for TREATMENT or OPPONENT_TREATMENT and 0 for every other
        /// event, so summing it over updates counts treatments. A class that declares its own
        /// TreatmentsCount replaces this.
        /// </summary>
        ushort TreatmentsCount => (ushort)(EventType == GameEventType.TREATMENT || EventType == GameEventType.OPPONENT_TREATMENT ? 1 : 0);
        IDeviceCurrentStateData CurrentState { get; }
        IEnumerable<AchievementType> Achievements { get; }
        string GetDebugData();
    }

    /// <summary>A running game: its times and scenario, and the stream of statistic updates.</summary>
    public interface IGameEventHub
    {
        event Action<IDeviceStatisticUpdateContract> EventNotification;
        Guid GameId { get; }
        DateTime StartTime { get; }
        DateTime? EndTime { get; }
        TimeSpan Duration { get; }
        IScenarioDataContract Scenario { get; }
        void SubmitEvent(IDeviceEvent deviceEvent, ushort playerId, TeamValue playerTeamColor);
    }

    public interface IGameSessionInfoProvider
    {
        int GameSessionId { get; }
        bool GameSessionStarted { get; }
        TimeSpan GameSessionDuration { get; }
        DateTime GameSessionStartTime { get; }
        DateTime? GameSessionFinishTime { get; }
        int PlayersCount { get; }
        int GamesCount { get; }
    }

    /// <summary>Result of a game start: the game's event hub and, once recorded, its session.</summary>
    public class GameStartResult : Result
    {
        /// <summary>
        /// The constructor is private and always passes true with an empty message, so this type
        /// can only represent a successful start.
        /// </summary>
        private GameStartResult(IGameEventHub eventHub) : base(true, string.Empty)
        {
            EventHub = eventHub;
        }

        public IGameEventHub EventHub { get; }

        /// <summary>
        /// Has a public setter, so it can be null until a session is assigned after the result is
        /// created.
        /// </summary>
        public IGameSessionStatisticDataContract Session { get; set; }

        public static GameStartResult GenerateSuccess(IGameEventHub eventHub) => new GameStartResult(eventHub);
    }

    /// <summary>Result of a game stop: the devices that were in the game.</summary>
    public class GameStopResult : Result
    {
        /// <summary>
        /// Follows the same pattern: a private constructor, created only through GenerateSuccess,
        /// and always a success.
        /// </summary>
        private GameStopResult(List<IPlayableDeviceContract> devicesInGame) : base(true, string.Empty)
        {
            DevicesInGame = devicesInGame;
        }

        /// <summary>
        /// The list passed to GenerateSuccess, kept as is without being copied.
        /// </summary>
        public List<IPlayableDeviceContract> DevicesInGame { get; }

        public static GameStopResult GenerateSuccess(List<IPlayableDeviceContract> devicesInGame) => new GameStopResult(devicesInGame);
    }
}
