/*
 * Adds one signed parameter, defaulting to 100, to every scenario that exists when this runs.
 */
using System;
using ObreFen.Data.Database.Enities;
using LiteDB;

namespace ObreFen.Data.Migrations
{
    [MigrationVersion(9)]
    public class UserVersion_9 : MigrationBase
    {
        protected override void ApplyInner()
        {
            var scenarios = ScenarioData.GetList();
            foreach (var scenario in scenarios)
            {
                // BitConverter.GetBytes(100) yields four bytes. Scenarios created after this
                // migration do not get the parameter from here.
                var parameter = new ScenarioParameterData
                {
                    Code = 2164260877U,
                    Scenario = scenario,
                    HasSign = true,
                    Value = BitConverter.GetBytes(100)
                };
                ScenarioParameterData.Insert(parameter);
            }
        }
    }
}
