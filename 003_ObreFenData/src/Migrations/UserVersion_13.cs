/*
 * Adds a TEAM2SCORE parameter to every scenario, with a signed value of 100. The value is stored
 * as the four bytes that BitConverter.GetBytes gives for an int, in the machine's byte order.
 */
namespace ObreFen.Data.Migrations
{
    using System;

    using ObreFen.Common.Log;
    using ObreFen.Data.Database.Enities;

    [MigrationVersion(13)]
    public class UserVersion_13 : MigrationBase
    {
        protected override void ApplyInner()
        {
            foreach (var scenario in ScenarioData.GetList())
            {
                ScenarioParameterData.Insert(new ScenarioParameterData
                {
                    Code = (uint)PrimitiveScenarioParameterCodes.TEAM2SCORE,
                    Scenario = scenario,
                    HasSign = true,
                    Value = BitConverter.GetBytes(100)
                });
            }
        }
    }
}
