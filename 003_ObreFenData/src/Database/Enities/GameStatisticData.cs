/*
 * One game's record: its session, timing, scenario, the device and scoring settings it ran with,
 * teams and leader colour, and a nullable time of the last game server export. The per-team
 * figures are TeamStatisticData rows that point back to this game. TeamsStatistic queries them on
 * first read and keeps the list until ResetReferencedProperties clears it.
 */
using System;
using System.Collections.Generic;
using LiteDB;
using ObreFen.Common;

namespace ObreFen.Data.Database.Enities
{
    public class GameStatisticData : BaseModel<GameStatisticData>
    {
        private List<TeamStatisticData> _teamsStatistic;

        /// <summary>
        /// LiteDB keeps only the session's id in this field.
        /// </summary>
        [BsonRef]
        public GameSessionStatisticData GameSession { get; set; }
        public Guid GameId { get; set; }
        public bool IsOffline { get; set; }
        public DateTime GameStartTime { get; set; }
        public DateTime GameFinishTime { get; set; }
        public TimeSpan GameDuration { get; set; }
        public bool IsCustomScenario { get; set; }
        public string ScenarioName { get; set; }
        public string ScenarioType { get; set; }
        public string TournamentName { get; set; }

        public bool VampireMode { get; set; }
        public IRSensorModeType IRSensorMode { get; set; }
        public byte BackgroundBrightness { get; set; }
        public DamageGlowColor DamageGlowColor { get; set; }
        public bool RestoreCatridgesOnRespawn { get; set; }

        public bool HasFieldDevices { get; set; }
        public bool FriendlyFireMode { get; set; }
        /// <summary>
        /// These are the points per event type, one field for each event.
        /// </summary>
        public int DeathPoints { get; set; }
        public int FragPoints { get; set; }
        public int RevivePoints { get; set; }
        public int HitPoints { get; set; }
        public int KillTeammatePoints { get; set; }
        public int FlagSetPoints { get; set; }
        public int DeviceCapturingPoints { get; set; }
        public int DeviceDestroyPoints { get; set; }
        public int DeviceKeepingPoints { get; set; }
        public int DeviceExplosionPoints { get; set; }
        public GameFinishConditionType GameFinishCondition { get; set; }

        public int TeamsCount { get; set; }
        /// <summary>
        /// TeamValue names
        /// </summary>
        public string[] TeamsColors { get; set; }
        public int PlayersCount { get; set; }
        public TeamValue LeaderTeamColor { get; set; }
        public DateTime? LastGameServerExportTime { get; set; }

        /// <summary>
        /// Matches team rows whose GameStatistic reference id equals this Id; the list is never
        /// saved with the game.
        /// </summary>
        [BsonIgnore]
        public List<TeamStatisticData> TeamsStatistic => _teamsStatistic ?? (_teamsStatistic = TeamStatisticData.GetList(Query.EQ("GameStatistic.$id", Id)));

        /// <summary>
        /// Drops the cached team list so the next read queries the database again.
        /// </summary>
        public override void ResetReferencedProperties()
        {
            _teamsStatistic = null;
        }
    }
}
