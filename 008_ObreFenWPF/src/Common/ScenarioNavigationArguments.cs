/*
 * Navigation arguments that carry a SelectedScenarioDelegate; the constructor stores it and leaves
 * View unset.
 */
namespace ObreFen.WPF.Common
{
    public class ScenarioNavigationArguments : NavigationArgumentsBase
    {
        public SelectedScenarioDelegate SelectedScenario { get; }

        public ScenarioNavigationArguments(SelectedScenarioDelegate selectedScenario)
        {
            SelectedScenario = selectedScenario;
        }
    }
}
