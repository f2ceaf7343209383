/*
 * A game session's start and finish times and its offline flag.
 */
using System;
using LiteDB;

namespace ObreFen.Data.Database.Enities
{
    public class GameSessionStatisticData : BaseModel<GameSessionStatisticData>
    {
        public DateTime SessionStartTime { get; set; }
        public DateTime? SessionFinishTime { get; set; }
        public bool IsOffline { get; set; }

        /// <summary>
        /// This is not stored; it is true once a finish time is set.
        /// </summary>
        [BsonIgnore]
        public bool IsFinished => SessionFinishTime.HasValue;
    }
}
