/*
 * Carries the selected scenario item as navigation arguments; View and IsBackNavigation stay at
 * their defaults.
 */
namespace ObreFen.WPF.Common
{
    public class LobbyNavigationArguments : NavigationArgumentsBase
    {
        public ScenarioItemViewModel Scenario { get; }

        public LobbyNavigationArguments(ScenarioItemViewModel scenario)
        {
            Scenario    = scenario;
        }
    }
}
