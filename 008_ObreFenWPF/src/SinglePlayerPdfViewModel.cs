/*
 * Builds the data for one player's PDF report. This covers the player's 1-based rank by rate
 * points, top-five lists by points and frags, either top accuracy (grouped) or the players who
 * killed this player, grouped achievements with a "+N" overflow entry, and up to three weapons.
 * The parameterless constructor fills these from a newly created GameStatsResultsViewModel, with a
 * randomly chosen player, random achievements and random weapons. The other constructor uses the
 * data passed in. Both constructors hide the game duration title when there is no duration.
 */
using ObreFen.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObreFen.WPF
{
    public class SinglePlayerPdfViewModel : PdfReportBaseViewModel
    {
        /// <summary>
        /// Caps each top list; GetTopFivePlayersThatFraggedMe uses its own literal 5.
        /// </summary>
        private const int TopListItemsCount = 5;
        /// <summary>
        /// The full player list, which GetTopFivePlayersThatFraggedMe searches to turn killer ids
        /// into players. Both constructors fill it before that call.
        /// </summary>
        private List<IDeviceGameStatisticDataContract> _deviceGameStatisticDataContracts;

        public SinglePlayerPdfViewModel()
        {
            // Set to true before the branch below, so this constructor always builds the accuracy
            // list and never the fragged-me list.
            IsGroupedStatistic = true;
            var gameStatsResultsViewModel = new GameStatsResultsViewModel();
            if (gameStatsResultsViewModel?.GameStatsModel != null)
            {
                GameDuration = gameStatsResultsViewModel.GameStatsModel.GameDuration;
            }
            _deviceGameStatisticDataContracts = gameStatsResultsViewModel.PlayersStats.Cast<IDeviceGameStatisticDataContract>().ToList();
            DeviceGameStatisticDataContract = gameStatsResultsViewModel.PlayersStats.GetRandomItemFromList();
            // Ten random values that can repeat, which FillAchievements then groups and counts.
            var achievements = Enumerable.Range(0, 10).Select(i => RandomProvider.GetEnum<AchievementType>()).ToList();
            FillAchievements(achievements);
            var cast = gameStatsResultsViewModel.PlayersStats.OrderByDescending(s => s.RatePoints).Cast<IDeviceGameStatisticDataContract>().ToList();
            // IndexOf returns -1 when the player isn't found, which gives a place of 0.
            // OrderByDescending is stable, so tied players keep their list order, and the earlier
            // one ranks higher.
            PlaceInTheGame = cast.IndexOf(DeviceGameStatisticDataContract) + 1;
            TopFivePlayersByPoints = gameStatsResultsViewModel.PlayersStats.OrderByDescending(p => p.RatePoints).Take(TopListItemsCount).Cast<IDeviceGameStatisticDataContract>().ToList();
            TopFivePlayersByFrags = gameStatsResultsViewModel.PlayersStats.OrderByDescending(p => p.FragsCount).Take(TopListItemsCount).Cast<IDeviceGameStatisticDataContract>().ToList();

            if (!IsGroupedStatistic)
            {
                TopFivePlayersThatFraggedMe = GetTopFivePlayersThatFraggedMe();
            }
            else
            {
                TopFivePlayersByAccuracy = gameStatsResultsViewModel.PlayersStats.OrderByDescending(p => p.Accuracy).Take(TopListItemsCount).Cast<IDeviceGameStatisticDataContract>().ToList();
            }
            ScenarioName = gameStatsResultsViewModel?.GameStatsModel?.ScenarioName;
            Weapons = new List<WeaponType>()
            {
                RandomProvider.GetNextWeapon(),
                RandomProvider.GetNextWeapon(),
                RandomProvider.GetNextWeapon()
            };

            if (GameDuration == null)
            {
                GameDurationTitleVisible = false;
            }
        }

        /// <summary>
        /// deviceGameStatisticDataContract must not be null, because its achievements and weapons
        /// are read directly. The sequence is enumerated several times.
        /// </summary>
        public SinglePlayerPdfViewModel(IEnumerable<IDeviceGameStatisticDataContract> deviceGameStatisticDataContracts, IDeviceGameStatisticDataContract deviceGameStatisticDataContract, bool isGroupedStatistic, bool isOffline,
            string scenarioName = null, TimeSpan? gameDuration = null)
        {
            GameDuration = gameDuration;
            IsOffline = isOffline;

            _deviceGameStatisticDataContracts = deviceGameStatisticDataContracts.ToList();
            DeviceGameStatisticDataContract = deviceGameStatisticDataContract;
            // The achievements list must not be null, because GroupBy inside FillAchievements
            // would throw.
            FillAchievements(DeviceGameStatisticDataContract.AchievementsList);

            var cast = deviceGameStatisticDataContracts.OrderByDescending(s => s.RatePoints).ToList();
            PlaceInTheGame = cast.IndexOf(DeviceGameStatisticDataContract) + 1;
            TopFivePlayersByPoints = deviceGameStatisticDataContracts.OrderByDescending(p => p.RatePoints).Take(TopListItemsCount).ToList();
            TopFivePlayersByFrags = deviceGameStatisticDataContracts.OrderByDescending(p => p.FragsCount).Take(TopListItemsCount).ToList();

            // This reads the parameter, because the IsGroupedStatistic property is only assigned
            // further down.
            if (!isGroupedStatistic)
            {
                TopFivePlayersThatFraggedMe = GetTopFivePlayersThatFraggedMe();
            }
            else
            {
                TopFivePlayersByAccuracy = deviceGameStatisticDataContracts.OrderByDescending(p => p.Accuracy).Take(TopListItemsCount).Cast<IDeviceGameStatisticDataContract>().ToList();
            }
            ScenarioName = scenarioName;
            IsGroupedStatistic = isGroupedStatistic;

            // With no weapons on the contract, Weapons stays null.
            if (deviceGameStatisticDataContract.Weapons != null)
            {
                // With three or fewer entries, only duplicates are removed; for example, [A, A, B]
                // becomes [A, B].
                if (deviceGameStatisticDataContract.Weapons.Count() <= 3)
                {
                    Weapons = deviceGameStatisticDataContract.Weapons.Distinct().ToList();
                }
                else
                {
                    // Ranks weapons by how often they appear and keeps the top three. For example,
                    // [A, B, A, C, D, A, B] gives A(3), B(2), C(1), D(1), so the result is [A, B,
                    // C]. C beats D because GroupBy keeps first-seen order and the sort is stable.
                    var weaponsGroup = deviceGameStatisticDataContract.Weapons.GroupBy(w => w);
                    Weapons = weaponsGroup.OrderByDescending(w => w.Count())
                        .Select(w => w.Key)
                        .Take(3)
                        .ToList();
                }
            }

            if (GameDuration == null)
            {
                GameDurationTitleVisible = false;
            }
        }

        /// <summary>
        /// Sorts this player's KillsStats by kill count, highest first, and matches each key
        /// against GamePlayerId in the full list. Ids with no match are dropped before Take(5), so
        /// they don't use up any of the five places.
        /// </summary>
        private List<DeviceGameStatisticViewModelPdfWarpper> GetTopFivePlayersThatFraggedMe()
        {
            return DeviceGameStatisticDataContract.KillsStats.OrderByDescending(s => s.Value)
                .Select(s => new
                {
                    player = _deviceGameStatisticDataContracts.FirstOrDefault(p => p.GamePlayerId == s.Key),
                    killCount = s.Value
                })
                .Where(s => s.player != null)
                .Take(5)
                .Select(s => new DeviceGameStatisticViewModelPdfWarpper(s.player, s.killCount))
                .ToList();
        }

        public string ScenarioName { get; set; }
        public List<AchievementTypeWrapper> AchievementsList { get; set; }
        public IDeviceGameStatisticDataContract DeviceGameStatisticDataContract { get; set; }
        public int PlaceInTheGame { get; set; }
        public List<IDeviceGameStatisticDataContract> TopFivePlayersByPoints { get; set; }
        public List<IDeviceGameStatisticDataContract> TopFivePlayersByFrags { get; set; }
        public List<DeviceGameStatisticViewModelPdfWarpper> TopFivePlayersThatFraggedMe { get; set; }
        public List<IDeviceGameStatisticDataContract> TopFivePlayersByAccuracy { get; set; }
        public bool IsGroupedStatistic { get; set; }
        public List<WeaponType> Weapons { get; set; }

        /// <summary>
        /// Groups the achievements by type and orders them by count, highest first. When there are
        /// more than ten distinct types, the first ten are kept and a placeholder carrying the
        /// remainder is added. For example, 13 distinct types give 10 entries plus "+3". The cap
        /// counts distinct types, not total achievements.
        /// </summary>
        private void FillAchievements(IEnumerable<AchievementType> achievements)
        {
            AchievementsList = achievements
                .GroupBy(a => a)
                .Select(g => new GroupedAchievement(g.Key, g.Count()))
                .OrderByDescending(a => a.Count)
                .Select(a => new AchievementTypeWrapper(a))
                .ToList();

            var count = AchievementsList.Count;
            if (AchievementsList.Count > 10)
            {
                AchievementsList = AchievementsList.Take(10)
                    .ToList();
                AchievementsList.Add(new AchievementTypeWrapper(count - 10));
            }
        }
    }

    public class DeviceGameStatisticViewModelPdfWarpper
    {
        public DeviceGameStatisticViewModelPdfWarpper(IDeviceGameStatisticDataContract deviceGameStatisticDataContract, int fragsOnMeCount)
        {
            DeviceGameStatisticDataContract = deviceGameStatisticDataContract;
            FragsOnMeCount = fragsOnMeCount;
        }

        public IDeviceGameStatisticDataContract DeviceGameStatisticDataContract { get; set; }
        public int FragsOnMeCount { get; set; }

        /// <summary>
        /// Falls back to Red when no player is attached.
        /// </summary>
        public TeamValue TeamColor => DeviceGameStatisticDataContract?.TeamColor ?? TeamValue.Red;
        public string PlayerGameNickName => DeviceGameStatisticDataContract?.PlayerGameNickName;
    }

    public class AchievementTypeWrapper
    {
        public AchievementTypeWrapper(GroupedAchievement achievement)
        {
            Achievement = achievement;
        }

        /// <summary>
        /// Builds the overflow entry shown after the ten kept achievements.
        /// </summary>
        public AchievementTypeWrapper(int outOfRangeItemsCount)
        {
            OutOfRangeItemsCount = outOfRangeItemsCount;
            Achievement = GroupedAchievement.OutOfRangePlaceHolder;
        }

        public GroupedAchievement Achievement { get; set; }
        public int OutOfRangeItemsCount { get; set; }
        /// <summary>
        /// Gives no text for a zero or negative count; for example, 3 gives "+3".
        /// </summary>
        public string OutOfRangeItemsCountString => OutOfRangeItemsCount <= 0 ? null : $"+{OutOfRangeItemsCount}";
    }

    public class GroupedAchievement
    {
        public GroupedAchievement(AchievementType achievement, int count = 0)
        {
            Achievement = achievement;
            Count = count;
        }

        /// <summary>
        /// Creates a new instance on every access.
        /// </summary>
        public static GroupedAchievement OutOfRangePlaceHolder => new GroupedAchievement(AchievementType.OutOfRangePlaceHolder, 0);
        /// <summary>
        /// True only for an achievement earned more than once; the placeholder's count of 0 makes
        /// it false.
        /// </summary>
        public bool IsSummary => Count > 1;
        public int Count { get; set; }
        public AchievementType Achievement { get; set; }
    }
}
