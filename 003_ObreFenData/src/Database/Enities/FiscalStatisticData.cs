/*
 * A billing row for a game session: its start date, counts of players, equipment and games, cost,
 * duration and client details.
 */
using System;
using LiteDB;

namespace ObreFen.Data.Database.Enities
{
    public class FiscalStatisticData : BaseModel<FiscalStatisticData>
    {
        /// <summary>
        /// Stored as the session's id; the object is filled only when included.
        /// </summary>
        [BsonRef]
        public GameSessionStatisticData GameSession { get; set; }
        public DateTime SessionStartDate { get; set; }
        public int PlayersCount { get; set; }
        public int EquipmentCount { get; set; }
        public int GamesCount { get; set; }
        public decimal Cost { get; set; }
        public TimeSpan Duration { get; set; }
        public string ClientName { get; set; }
        public string ClientPhone { get; set; }
        public string Notes { get; set; }
    }
}
