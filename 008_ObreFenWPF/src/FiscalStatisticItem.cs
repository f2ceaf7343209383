/*
 * One point of the fiscal statistic: the sessions of a day, week, month or year summed up (the
 * only aggregation there is), with the cost as the chart's value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class FiscalStatisticItem : IGeneralFiscalStatistic
    {
        /// <summary>
        /// Sums every item of the period into one point: SessionsCount is the number of items and
        /// each other figure is a sum. An empty sequence gives zeros, so HasSessions is false. Date
        /// keeps its default until the caller sets it.
        /// </summary>
        public FiscalStatisticItem(IEnumerable<IGeneralFiscalStatistic> items, FiscalStatisticPeriodType period, FiscalStatisticAggregationType aggregationType)
        {
            var list = items.ToList();
            Period = period;
            AggregationType = aggregationType;
            SessionsCount = list.Count;
            Cost = list.Sum(x => x.Cost);
            // Durations are added as ticks because Sum has no TimeSpan overload.
            Duration = TimeSpan.FromTicks(list.Sum(x => x.Duration.Ticks));
            EquipmentCount = list.Sum(x => x.EquipmentCount);
            GamesCount = list.Sum(x => x.GamesCount);
            PlayersCount = list.Sum(x => x.PlayersCount);
        }

        public DateTime Date { get; set; }
        public FiscalStatisticPeriodType Period { get; }
        public FiscalStatisticAggregationType AggregationType { get; }
        public int SessionsCount { get; }
        public decimal Cost { get; }
        public TimeSpan Duration { get; }
        public int EquipmentCount { get; }
        public int GamesCount { get; }
        public int PlayersCount { get; }
        public bool HasSessions => SessionsCount > 0;
        public double CostPointValue => (double)Cost;
        /// <summary>
        /// Uses TotalHours, so a day or more still shows in full: 26 hours 5 minutes gives 26:05,
        /// not 02:05.
        /// </summary>
        public string DurationDisplay => $"{(int)Duration.TotalHours:D2}:{Duration.Minutes:D2}";
        public string DayDisplay => Date.Day.ToString();
    }
}
