/*
 * One device's figures within one team's statistics for a game. It references the team statistic,
 * player and role, and holds the counters, weapon and achievement names, and the player's name,
 * nickname, phone and image stored on the row itself. Its per-victim kill counts are
 * DeviceGameStatisticKillsStatsData rows that point back to it. They are loaded on first read and
 * cached until ResetReferencedProperties drops them.
 */
using System.Collections.Generic;
using LiteDB;

namespace ObreFen.Data.Database.Enities
{
    public class DeviceGameStatisticData : BaseModel<DeviceGameStatisticData>
    {
        private List<DeviceGameStatisticKillsStatsData> _killsStats;

        /// <summary>
        /// LiteDB stores just the referenced document's id here, so the object holds only that id
        /// unless the query includes it.
        /// </summary>
        [BsonRef]
        public TeamStatisticData TeamStatistic { get; set; }
        [BsonRef]
        public PlayerData Player { get; set; }
        [BsonRef]
        public PlayerRoleData PlayerRole { get; set; }

        public ushort GamePlayerId { get; set; }
        public short DeviceTypeIndex { get; set; }
        public decimal Accuracy { get; set; }
        public ushort DeathsCount { get; set; }
        public ushort DeviceCapturingsCount { get; set; }
        public ushort FragsCount { get; set; }
        public ushort HitsCount { get; set; }
        public ushort MaxFragSeries { get; set; }
        public int RatePoints { get; set; }
        public ushort RevivalsCount { get; set; }
        public int ShotsCount { get; set; }
        public ushort TeammateKillsCount { get; set; }
        public ushort TreatmentsCount { get; set; }
        public ushort WoundsCount { get; set; }
        /// <summary>
        /// WeaponType names
        /// </summary>
        public string[] WeaponsName { get; set; }
        /// <summary>
        /// AchievementType names
        /// </summary>
        public IEnumerable<string> Achievements { get; set; }
        public string PlayerGameName { get; set; }
        public string PlayerGameNickName { get; set; }
        public string PlayerPhoneNumber { get; set; }
        public string PlayerGameImagePath { get; set; }

        /// <summary>
        /// Loaded on first read by matching each kills row's DeviceGameStatistic reference id to
        /// this Id, then reused; it is never saved with the row.
        /// </summary>
        [BsonIgnore]
        public List<DeviceGameStatisticKillsStatsData> KillsStats => _killsStats ?? (_killsStats = DeviceGameStatisticKillsStatsData.GetList(Query.EQ("DeviceGameStatistic.$id", Id)));

        /// <summary>
        /// Clearing the cache makes the next KillsStats read query the database again.
        /// </summary>
        public override void ResetReferencedProperties()
        {
            _killsStats = null;
        }
    }
}
