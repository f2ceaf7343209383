/*
 * Adds a MAXSCORE parameter to every scenario, signed, with the value 100 stored as the four int
 * bytes from BitConverter.GetBytes. Each scenario gets a new row, with no check for an existing
 * one.
 */
namespace ObreFen.Data.Migrations
{
    using System;

    using ObreFen.Common.Log;
    using ObreFen.Data.Database.Enities;

    [MigrationVersion(18)]
    public class UserVersion_18 : MigrationBase
    {
        protected override void ApplyInner()
        {
            foreach (var scenario in ScenarioData.GetList())
            {
                ScenarioParameterData.Insert(new ScenarioParameterData
                {
                    Code = (uint)PrimitiveScenarioParameterCodes.MAXSCORE,
                    Scenario = scenario,
                    HasSign = true,
                    Value = BitConverter.GetBytes(100)
                });
            }
        }
    }
}
