/*
 * Navigation arguments that carry a scenario data contract into a game session, fixed at
 * construction.
 */
using ObreFen.Common;

namespace ObreFen.WPF.Common
{
    public class GameSessionNavigationArguments : NavigationArgumentsBase
    {
        public IScenarioDataContract Scenario { get; }
        public GameSessionNavigationArguments(IScenarioDataContract scenario)
        {
            Scenario = scenario;
        }
    }
}
