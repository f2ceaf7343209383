/*
 * Read-only shapes of stored game statistics, nested from session to game to team to device: a
 * session lists its games, a game lists its teams, and a team lists its devices.
 * IGameStatisticDataShortContract holds summary fields for a game, and IGameStatisticDataContract
 * adds the scenario settings and point values of that game. Team and device statistics also
 * implement IGameItemStatisticDataContract.
 */
using System;
using System.Collections.Generic;

namespace ObreFen.Common
{
    public interface IGameStatisticDataShortContract : IDbDataContract
    {
        Guid GameId { get; }
        bool IsOffline { get; }
        string ScenarioName { get; }
        string ScenarioTypeName { get; }
        TimeSpan GameDuration { get; }
        DateTime? GameFinishTime { get; }
        DateTime GameStartTime { get; }
        bool HasFieldDevices { get; }
        TeamValue[] TeamsColors { get; }
        TeamValue LeaderTeamColor { get; }
        int TeamsCount { get; }
        int PlayersCount { get; }
        DateTime? LastGameServerExportTime { get; }
        /// <summary>
        /// A game points back to its session, and the session lists its games in GameStatistics, so
        /// this navigation runs both ways.
        /// </summary>
        IGameSessionStatisticDataContract GameSession { get; }
    }

    /// <summary>A finished game: its scenario settings and points, and the teams' statistics.</summary>
    public interface IGameStatisticDataContract : IGameStatisticDataShortContract
    {
        string TournamentName { get; }
        bool IsCustomScenario { get; }
        /// <summary>
        /// These ten point values match the ten point parameters that
        /// ScenarioExtension.GetScenarioEventPoint reads from a scenario.
        /// </summary>
        int DeathPoints { get; }
        int FragPoints { get; }
        int HitPoints { get; }
        int KillTeammatePoints { get; }
        int RevivePoints { get; }
        int FlagSetPoints { get; }
        int DeviceCapturingPoints { get; }
        int DeviceDestroyPoints { get; }
        int DeviceKeepingPoints { get; }
        int DeviceExplosionPoints { get; }
        GameFinishConditionType GameFinishCondition { get; }
        bool FriendlyFireMode { get; }
        bool VampireMode { get; }
        IRSensorModeType IRSensorMode { get; }
        byte BackgroundBrightness { get; }
        DamageGlowColor DamageGlowColor { get; }
        bool RestoreCatridgesOnRespawn { get; }
        IEnumerable<ITeamStatisticDataContract> TeamsStatistic { get; }
    }

    public interface ITeamStatisticDataContract : IDbDataContract, IGameItemStatisticDataContract
    {
        TeamValue Color { get; }
        string Name { get; }
        int TeamAvatarIndex { get; }
        bool IsWinner { get; }
        ushort DeviceCapturingsCount { get; }
        ushort RevivalsCount { get; }
        /// <summary>
        /// An int here, unlike the live ushort ShotsCount, so a team's total over many devices can
        /// exceed 65535 without wrapping.
        /// </summary>
        int ShotsCount { get; }
        ushort TeammateKillsCount { get; }
        IEnumerable<IDeviceGameStatisticDataContract> DevicesStatistic { get; }
    }

    public interface IDeviceGameStatisticDataContract : IDbDataContract, IGameItemStatisticDataContract
    {
        /// <summary>
        /// Uses the same ushort type as the live PlayerId and as the keys of KillsStats.
        /// </summary>
        ushort GamePlayerId { get; }
        /// <summary>
        /// A short, like the DeviceTypeIndex enum. The explicit DeviceType cast from short turns it
        /// back into a type and gives Undefined for an unknown value.
        /// </summary>
        short DeviceTypeIndex { get; }
        IPlayerDataContract Player { get; }
        IPlayerRoleDataContract PlayerRole { get; }
        string PlayerGameName { get; }
        string PlayerGameNickName { get; }
        string PlayerPhoneNumber { get; }
        string PlayerGameImagePath { get; }
        TeamValue TeamColor { get; }
        ushort DeviceCapturingsCount { get; }
        ushort MaxFragSeries { get; }
        ushort RevivalsCount { get; }
        int ShotsCount { get; }
        ushort TeammateKillsCount { get; }
        IEnumerable<WeaponType> Weapons { get; }
        /// <summary>
        /// Keyed by ushort, the type of GamePlayerId.
        /// </summary>
        Dictionary<ushort, int> KillsStats { get; }
        IEnumerable<AchievementType> AchievementsList { get; }
    }

    public interface IGameSessionStatisticDataContract : IDbDataContract
    {
        bool IsOffline { get; }
        DateTime SessionStartTime { get; }
        DateTime? SessionFinishTime { get; }
        IEnumerable<IGameStatisticDataContract> GameStatistics { get; }
    }

    /// <summary>
    /// Combines a database id with IGeneralFiscalStatistic and ties the record to a game session
    /// and a client.
    /// </summary>
    public interface IFiscalStatisticDataContract : IDbDataContract, IGeneralFiscalStatistic
    {
        int GameSessionId { get; }
        DateTime SessionStartDate { get; }
        string ClientName { get; }
        string ClientPhone { get; }
        string Notes { get; }
    }
}
