/*
 * Holds one game session's statistics as settable properties: its id, an offline flag, start and
 * optional finish time, per-game statistics and fiscal statistics.
 */
using ObreFen.Common;
using System;
using System.Collections.Generic;

namespace ObreFen.WPF
{
    public class MockGameSessionStatisticDataContract : IGameSessionStatisticDataContract
    {
        public MockGameSessionStatisticDataContract(int id, DateTime sessionStartTime, DateTime? sessionFinishTime)
        {
            Id = id;
            SessionStartTime = sessionStartTime;
            SessionFinishTime = sessionFinishTime;
        }

        public int Id { get; set; }
        public bool IsOffline { get; set; }

        public DateTime SessionStartTime { get; set; }

        public DateTime? SessionFinishTime { get; set; }

        /// <summary>
        /// MockDataProvider assigns the same list it also adds to its global GameStatistic.
        /// </summary>
        public IEnumerable<IGameStatisticDataContract> GameStatistics { get; set; }

        public IFiscalStatisticDataContract FiscalStatistic { get; set; }
    }
}
