/*
 * One team's totals in one game: its colour, avatar, name, winner flag, counters and rate points.
 * Its per-device rows point back to it and are loaded on first read.
 */
using System.Collections.Generic;
using LiteDB;
using ObreFen.Common;

namespace ObreFen.Data.Database.Enities
{
    public class TeamStatisticData : BaseModel<TeamStatisticData>
    {
        private List<DeviceGameStatisticData> _devicesStatistic;

        /// <summary>
        /// Held as the game's id in LiteDB.
        /// </summary>
        [BsonRef]
        public GameStatisticData GameStatistic { get; set; }
        public TeamValue Color { get; set; }
        public int TeamAvatarIndex { get; set; }
        public string Name { get; set; }
        public bool IsWinner { get; set; }
        public ushort DeathsCount { get; set; }
        public ushort DeviceCapturingsCount { get; set; }
        public ushort FragsCount { get; set; }
        /// <summary>
        /// Hits and wounds are int here, while the per-device rows count them as ushort.
        /// </summary>
        public int HitsCount { get; set; }
        public ushort RevivalsCount { get; set; }
        public int ShotsCount { get; set; }
        public ushort TeammateKillsCount { get; set; }
        public ushort TreatmentsCount { get; set; }
        public int WoundsCount { get; set; }
        public int RatePoints { get; set; }

        /// <summary>
        /// The team's device statistics with their Player and PlayerRole loaded.
        /// </summary>
        [BsonIgnore]
        public List<DeviceGameStatisticData> DevicesStatistic => _devicesStatistic ?? (_devicesStatistic = DeviceGameStatisticData.Include(x => x.Player).Include(x => x.PlayerRole).GetList(Query.EQ("TeamStatistic.$id", Id)));

        /// <summary>
        /// Drops the cached device list, so the next read queries again with Player and PlayerRole
        /// included.
        /// </summary>
        public override void ResetReferencedProperties()
        {
            _devicesStatistic = null;
        }
    }
}
