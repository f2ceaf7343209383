using System;
using ObreFen.Common;
using ObreFen.Data.Database.Enities;

namespace ObreFen.Data.Migrations
{
    /// <summary>
    /// Gives every scenario its game finish condition (the game's duration; an int, as the scenario editor reads it)
    /// and the frags counts that the frags conditions end a game at (a byte each).
    /// </summary>
    [MigrationVersion(4)]
    public class UserVersion_4 : MigrationBase
    {
        protected override void ApplyInner()
        {
            foreach (var scenario in ScenarioData.GetList())
            {
                ScenarioParameterData.Insert(new[]
                {
                    new ScenarioParameterData { Code = (uint)ParametersIdentity.Parameters.GameFinishConditionType, Scenario = scenario, HasSign = true, Value = BitConverter.GetBytes((int)GameFinishConditionType.GameDuration) },
                    new ScenarioParameterData { Code = (uint)ParametersIdentity.Parameters.FragsPlayerCount, Scenario = scenario, Value = new byte[] { 10 } },
                    new ScenarioParameterData { Code = (uint)ParametersIdentity.Parameters.FragsTeamCount, Scenario = scenario, Value = new byte[] { 50 } }
                });
            }
        }
    }
}
