/*
 * Generates a team's statistics for demo display. CreateRandom builds a random number of
 * per-device entries, each with its own kill dictionary, and wraps them with random team totals.
 * The team starts as not winning; MockGameStatisticDataContract.CreateRandom picks the winner
 * afterwards. The team totals are drawn on their own and are not sums of the device entries.
 */
using ObreFen.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObreFen.WPF
{
    public class MockTeamStatisticDataContract : ITeamStatisticDataContract
    {
        public MockTeamStatisticDataContract(TeamValue color, ushort deathsCount, ushort deviceCapturingsCount, IEnumerable<IDeviceGameStatisticDataContract> devicesStatistic,
            ushort fragsCount, int hitsCount, bool isWinner, string name, int ratePoints, ushort revivalsCount, int shotsCount, ushort teammateKillsCount,
            ushort treatmentsCount, int woundsCount, int teamAvatarIndex)
        {
            Color = color;
            DeathsCount = deathsCount;
            DeviceCapturingsCount = deviceCapturingsCount;
            DevicesStatistic = devicesStatistic;
            FragsCount = fragsCount;
            HitsCount = hitsCount;
            IsWinner = isWinner;
            Name = name;
            RatePoints = ratePoints;
            RevivalsCount = revivalsCount;
            ShotsCount = shotsCount;
            TeammateKillsCount = teammateKillsCount;
            TreatmentsCount = treatmentsCount;
            WoundsCount = woundsCount;
            TeamAvatarIndex = teamAvatarIndex;
        }

        public TeamValue Color { get; set; }

        public ushort DeathsCount { get; set; }

        public ushort DeviceCapturingsCount { get; set; }

        public IEnumerable<IDeviceGameStatisticDataContract> DevicesStatistic { get; set; }

        public ushort FragsCount { get; set; }

        public int HitsCount { get; set; }

        public bool IsWinner { get; set; }

        public string Name { get; set; }

        public int RatePoints { get; set; }

        public ushort RevivalsCount { get; set; }

        public int ShotsCount { get; set; }

        public ushort TeammateKillsCount { get; set; }

        public ushort TreatmentsCount { get; set; }

        public int WoundsCount { get; set; }

        public int TeamAvatarIndex { get; set; }

        /// <summary>
        /// Accuracy and Id are fixed at zero instead of being computed from the counts.
        /// </summary>
        public decimal Accuracy => decimal.Zero;

        public int Id => 0;

        public static ITeamStatisticDataContract CreateRandom(TeamValue teamColor)
        {
            var devicesStat = new List<IDeviceGameStatisticDataContract>();
            var devicesCount = RandomProvider.GetInt(15, 31);
            // Kill targets are drawn from ids 0 to devicesCount - 1, while the entries themselves
            // get ids 1 to devicesCount from i + 1.
            var allDeviceIds = Enumerable.Range(0, devicesCount).Select(i => (ushort)i).ToList();
            allDeviceIds.Shuffle();

            for (ushort i = 0; i < devicesCount; i++)
            {
                var id = (ushort)(i + 1);
                // Draws GetInt(5, 10) random targets, which may repeat. Distinct removes the
                // repeats before ToDictionary, which would throw on a duplicate key. For example,
                // draws 3, 7, 3 and 12 give keys 3, 7 and 12, each mapped to its own GetInt(2, 10)
                // kill count.
                var killStatistic = Enumerable.Range(0, RandomProvider.GetInt(5, 10))
                    .Select(n => RandomProvider.GetRandomItemFromList(allDeviceIds))
                    .Distinct()
                    .ToList()
                    .ToDictionary(k => k, v => RandomProvider.GetInt(2, 10));
                // The same value serves as both the player id and the game player id.
                devicesStat.Add(MockDeviceGameStatisticDataContract.CreateRandom(id, id, killStatistic));
            }

            // IsWinner starts false, the name is a random nickname, and each count field is drawn
            // on its own.
            return new MockTeamStatisticDataContract(
                teamColor,
                RandomProvider.GetUshort(999),
                RandomProvider.GetUshort(999),
                devicesStat,
                RandomProvider.GetUshort(999),
                RandomProvider.GetInt(0, 50),
                false,
                RandomProvider.GetNickName(),
                RandomProvider.GetInt(0, 50),
                RandomProvider.GetUshort(999),
                RandomProvider.GetInt(0, 50),
                RandomProvider.GetUshort(999),
                RandomProvider.GetUshort(999),
                RandomProvider.GetInt(0, 5),
                RandomProvider.GetTeamAvatarIndex());
        }
    }
}
