using LiteDB;

namespace ObreFen.Data.Database.Enities
{
    /// <summary>
    /// How many times a device's player killed the player with GamePlayerId.
    /// </summary>
    public class DeviceGameStatisticKillsStatsData : BaseModel<DeviceGameStatisticKillsStatsData>
    {
        [BsonRef]
        public DeviceGameStatisticData DeviceGameStatistic { get; set; }
        public ushort GamePlayerId { get; set; }
        public int KillsCount { get; set; }
    }
}
