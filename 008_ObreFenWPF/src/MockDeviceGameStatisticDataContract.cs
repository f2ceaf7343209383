/*
 * Holds one player's per-device game statistics for demo display, filled either from explicit
 * values or from random ones through CreateRandom. CreateRandom makes a random player with
 * MockPlayerDataContract and copies its name, nickname and phone into the matching fields. It also
 * picks two weapons and a random subset of achievement names, then hands everything to the
 * constructor. The constructor stores each argument as given, except achievements, which it turns
 * from names into AchievementType values. The kill dictionary from the caller is stored by
 * reference, so later changes to it by the caller show through KillsStats.
 */
using ObreFen.Common;
using System.Collections.Generic;
using System.Linq;

namespace ObreFen.WPF
{
    public class MockDeviceGameStatisticDataContract : IDeviceGameStatisticDataContract
    {
        /// <summary>
        /// Starts true, so a new item is shown unless a consumer sets it false.
        /// </summary>
        public bool IsVisibleInAnimatedItemsControl { get; set; } = true;

        public MockDeviceGameStatisticDataContract(decimal accuracy, ushort deathsCount, ushort deviceCapturingsCount, ushort fragsCount, ushort hitsCount,
            ushort maxFragSeries, IPlayerDataContract player, string playerGameName, string playerGameNickName, string playerPhoneNumber, int ratePoints, ushort revivalsCount,
            int shotsCount, ushort teammateKillsCount, ushort treatmentsCount, WeaponType[] weapons, ushort woundsCount, string[] achievements, IPlayerRoleDataContract playerRole,
            ushort gamePlayerId, Dictionary<ushort, int> killsStats)
        {
            Accuracy = accuracy;
            DeathsCount = deathsCount;
            DeviceCapturingsCount = deviceCapturingsCount;
            FragsCount = fragsCount;
            HitsCount = hitsCount;
            MaxFragSeries = maxFragSeries;
            Player = player;
            PlayerGameName = playerGameName;
            PlayerGameNickName = playerGameNickName;
            PlayerPhoneNumber = playerPhoneNumber;
            RatePoints = ratePoints;
            RevivalsCount = revivalsCount;
            ShotsCount = shotsCount;
            TeammateKillsCount = teammateKillsCount;
            TreatmentsCount = treatmentsCount;
            Weapons = weapons;
            WoundsCount = woundsCount;
            // The Select is deferred, so the names are parsed into AchievementType each time
            // AchievementsList is enumerated. Enum.Parse throws for a name that is not a member;
            // the names from CreateRandom come from Enum.GetNames of the same enum.
            AchievementsList = achievements.Select(x => (AchievementType)System.Enum.Parse(typeof(AchievementType), x));
            PlayerRole = playerRole;
            GamePlayerId = gamePlayerId;
            KillsStats = killsStats;
        }

        public decimal Accuracy { get; set; }

        public ushort DeathsCount { get; set; }

        public ushort DeviceCapturingsCount { get; set; }

        public ushort FragsCount { get; set; }

        public int HitsCount { get; set; }

        public ushort MaxFragSeries { get; set; }

        public IPlayerDataContract Player { get; set; }

        public string PlayerGameName { get; set; }

        public string PlayerGameNickName { get; set; }

        public string PlayerPhoneNumber { get; set; }

        public string PlayerGameImagePath { get; set; }

        public int RatePoints { get; set; }

        public ushort RevivalsCount { get; set; }

        public int ShotsCount { get; set; }

        public ushort TeammateKillsCount { get; set; }

        public ushort TreatmentsCount { get; set; }

        public IEnumerable<WeaponType> Weapons { get; set; }

        public int WoundsCount { get; set; }

        public IEnumerable<AchievementType> AchievementsList { get; set; }

        public IPlayerRoleDataContract PlayerRole { get; set; }

        public ushort GamePlayerId { get; set; }

        /// <summary>
        /// Fixed to the Complex device type's index, whatever the other data holds.
        /// </summary>
        public short DeviceTypeIndex => DeviceType.Complex.Index;

        public Dictionary<ushort, int> KillsStats { get; set; }

        public TeamValue TeamColor { get; set; }

        public int Id { get; set; }

        public static IDeviceGameStatisticDataContract CreateRandom(int id, ushort gamePlayerId, Dictionary<ushort, int> killStatistic)
        {
            var player = MockPlayerDataContract.CreateRandom(id);
            // achievementsCount holds the name of every AchievementType member. Shuffling it in
            // place and then taking a prefix gives a random subset without repeats; for example,
            // shuffled [C, A, D, B] with a count of 2 gives C and A.
            var achievementsCount = System.Enum.GetNames(typeof(AchievementType));
            achievementsCount.Shuffle();
            var weapon1 = RandomProvider.GetNextWeapon();
            var weapon2 = RandomProvider.GetNextWeapon();
            var hitsCount = RandomProvider.GetUshort(20);
            var shotCount = RandomProvider.GetInt(20, 100);
            // Arguments follow the constructor's order. The first random int becomes Accuracy
            // through the implicit int-to-decimal conversion, and the name, nickname and phone
            // come from the generated player, so they match Player.
            return new MockDeviceGameStatisticDataContract(
                RandomProvider.GetInt(1, 100),
                RandomProvider.GetUshort(999),
                RandomProvider.GetUshort(999),
                RandomProvider.GetUshort(999),
                hitsCount,
                RandomProvider.GetUshort(999),
                player,
                player.Name,
                player.NickName,
                player.PhoneNumber,
                RandomProvider.GetInt(0, 50),
                RandomProvider.GetUshort(999),
                shotCount,
                RandomProvider.GetUshort(999),
                RandomProvider.GetUshort(999),
                new[] { weapon1, weapon2 },
                RandomProvider.GetUshort(999),
                achievementsCount.Take(RandomProvider.GetInt(2, achievementsCount.Length)).ToArray(),
                MockDataProvider.Roles.GetRandomItemFromList(),
            gamePlayerId,
            killStatistic);
        }
    }
}
