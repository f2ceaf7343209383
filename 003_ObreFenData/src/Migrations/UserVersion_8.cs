/*
 * Adds one unsigned parameter with value 1 to every existing scenario.
 */
using ObreFen.Data.Database.Enities;
using LiteDB;

namespace ObreFen.Data.Migrations
{
    [MigrationVersion(8)]
    public class UserVersion_8 : MigrationBase
    {
        protected override void ApplyInner()
        {
            var scenarios = ScenarioData.GetList();
            foreach (var scenario in scenarios)
            {
                var parameter = new ScenarioParameterData
                {
                    Code = 2164260876U,
                    Scenario = scenario,
                    HasSign = false,
                    Value = new byte[] { 1 }
                };
                ScenarioParameterData.Insert(parameter);
            }
        }
    }
}
