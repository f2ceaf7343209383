/*
 * Navigation arguments that carry a game's statistics view model plus a RemoveBackStep flag that
 * defaults to false; both are fixed at construction.
 */
namespace ObreFen.WPF.Common
{
    public class GameStatsResultsNavigationArguments : NavigationArgumentsBase
    {
        public GameStatisticViewModel GameStats { get; }
        public bool                   RemoveBackStep { get; }
        public GameStatsResultsNavigationArguments(GameStatisticViewModel gameStats, bool removeBackStep = false)
        {
            GameStats      = gameStats;
            RemoveBackStep = removeBackStep;
        }
    }
}
