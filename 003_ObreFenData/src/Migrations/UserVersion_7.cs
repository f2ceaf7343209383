/*
 * Adds three new signed parameters to every existing scenario, with default values of 100, 25 and
 * 50.
 */
using System;
using ObreFen.Data.Database.Enities;
using LiteDB;

namespace ObreFen.Data.Migrations
{
    [MigrationVersion(7)]
    public class UserVersion_7 : MigrationBase
    {
        protected override void ApplyInner()
        {
            var scenarios = ScenarioData.GetList();
            foreach (var scenario in scenarios)
            {
                // Value holds the 4-byte encoding of the int in the machine's byte order, and
                // HasSign marks the value as signed. No check is made for an existing parameter
                // with the same code, so each run inserts exactly three new records per scenario.
                var parameter = new ScenarioParameterData
                {
                    Code = 2164260873U,
                    Scenario = scenario,
                    HasSign = true,
                    Value = BitConverter.GetBytes(100)
                };
                ScenarioParameterData.Insert(parameter);
                parameter = new ScenarioParameterData
                {
                    Code = 2164260874U,
                    Scenario = scenario,
                    HasSign = true,
                    Value = BitConverter.GetBytes(25)
                };
                ScenarioParameterData.Insert(parameter);
                parameter = new ScenarioParameterData
                {
                    Code = 2164260875U,
                    Scenario = scenario,
                    HasSign = true,
                    Value = BitConverter.GetBytes(50)
                };
                ScenarioParameterData.Insert(parameter);
            }
        }
    }
}
