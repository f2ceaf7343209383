/*
 * Picks a single winner from team or device statistics by narrowing ties one criterion at a time.
 * Each step keeps only the entries with the best value for one statistic: highest rate points,
 * most frags, fewest deaths, most hits, fewest wounds, then highest accuracy (devices only), then
 * fewest treatments. A step that receives a single entry passes it through untouched. If more than
 * one entry is still tied after the last criterion, the result is a draw and the winner is null.
 * An empty input also gives null.
 */
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public static class TeamWinnerCalculator
    {


        public static TeamStatisticViewModel FindWinner(this IList<TeamStatisticViewModel> input)
        {
            // The empty check comes first because Max and Min throw on an empty sequence. For
            // example, with A at 10 points and 5 frags, B at 10 points and 3 frags, and C at 8
            // points, the points step keeps A and B, the frags step keeps A, and A is returned.
            return input.Count == 0 ? null : (TeamStatisticViewModel)input.Cast<IGameItemStatisticDataContract>().ToList().GetRatePointsWinner().
                GetFragsWinner().
                GetDeathsWinner().
                GetHitsWinner().
                GetWoundsWinner().
                GetTreatmentsWinner().
                CheckForDraw().FirstOrDefault();
        }

        public static DeviceGameStatisticViewModel FindWinner(this IList<IDeviceGameStatisticDataContract> input)
        {
            // Elements are expected to be DeviceGameStatisticViewModel instances, since the winner
            // is cast to that type.
            return input.Count == 0 ? null : (DeviceGameStatisticViewModel)input.Cast<IGameItemStatisticDataContract>().ToList().GetRatePointsWinner().
                GetFragsWinner().
                GetDeathsWinner().
                GetHitsWinner().
                GetWoundsWinner().
                GetAccuracyWinner().
                GetTreatmentsWinner().
                CheckForDraw().FirstOrDefault();
        }

        private static IEnumerable<IGameItemStatisticDataContract> GetRatePointsWinner(this IEnumerable<IGameItemStatisticDataContract> input)
        {
            if (input.Count() == 1)
            {
                return input;
            }
            var maxPoints = input.Max(x => x.RatePoints);
            // Where is deferred, so the next step's Count and Max calls re-run this filter over
            // the sequence.
            return input.Where(x => x.RatePoints == maxPoints);
        }
        private static IEnumerable<IGameItemStatisticDataContract> GetFragsWinner(this IEnumerable<IGameItemStatisticDataContract> input)
        {
            if (input.Count() == 1)
            {
                return input;
            }
            var maxFrags = input.Max(x => x.FragsCount);
            return input.Where(x => x.FragsCount == maxFrags);
        }
        private static IEnumerable<IGameItemStatisticDataContract> GetDeathsWinner(this IEnumerable<IGameItemStatisticDataContract> input)
        {
            if (input.Count() == 1)
            {
                return input;
            }
            var minDeaths = input.Min(x => x.DeathsCount);
            return input.Where(x => x.DeathsCount == minDeaths);
        }

        private static IEnumerable<IGameItemStatisticDataContract> GetHitsWinner(this IEnumerable<IGameItemStatisticDataContract> input)
        {
            if (input.Count() == 1)
            {
                return input;
            }
            var maxHits = input.Max(x => x.HitsCount);
            return input.Where(x => x.HitsCount == maxHits);
        }
        private static IEnumerable<IGameItemStatisticDataContract> GetWoundsWinner(this IEnumerable<IGameItemStatisticDataContract> input)
        {
            if (input.Count() == 1)
            {
                return input;
            }
            var minWounds = input.Min(x => x.WoundsCount);
            return input.Where(x => x.WoundsCount == minWounds);
        }

        private static IEnumerable<IGameItemStatisticDataContract> GetAccuracyWinner(this IEnumerable<IGameItemStatisticDataContract> input)
        {
            if (input.Count() == 1)
            {
                return input;
            }
            var maxAccuracy = input.Max(x => x.Accuracy);
            return input.Where(x => x.Accuracy == maxAccuracy);
        }

        private static IEnumerable<IGameItemStatisticDataContract> GetTreatmentsWinner(this IEnumerable<IGameItemStatisticDataContract> input)
        {
            if (input.Count() == 1)
            {
                return input;
            }
            var minTreatment = input.Min(x => x.TreatmentsCount);
            return input.Where(x => x.TreatmentsCount == minTreatment);
        }
        private static IEnumerable<IGameItemStatisticDataContract> CheckForDraw(this IEnumerable<IGameItemStatisticDataContract> input)
        {
            if (input.Count() == 1)
            {
                return input;
            }
            // Two or more entries equal on every criterion make a draw, and this empty list makes
            // FirstOrDefault return null.
            return new List<IGameItemStatisticDataContract>();
        }

    }
}
