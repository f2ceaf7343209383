/*
 * Navigation arguments that carry a session statistics view model, set once in the constructor and
 * read-only afterwards.
 */
namespace ObreFen.WPF.Common
{
    public class GameSessionStatisticNavigationArguments : NavigationArgumentsBase
    {
        public GameSessionStatisticViewModel SessionStats { get; }

        public GameSessionStatisticNavigationArguments(GameSessionStatisticViewModel sessionStats)
        {
            SessionStats = sessionStats;
        }
    }
}
