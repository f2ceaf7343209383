/*
 * Corrects one stored parameter to 1 or 2 on every scenario except WarOfTheWorlds.
 */
using System;
using System.Linq;
using ObreFen.Data.Database.Enities;

namespace ObreFen.Data.Migrations {
    [MigrationVersion(11)]
    public class UserVersion_11 : MigrationBase {
        protected override void ApplyInner() {
            var scenarios = ScenarioData.GetList();
            foreach (var scenario in scenarios) {
                if (scenario.Code == "WarOfTheWorlds") {
                    continue;
                }
                var value = scenario.Parameters.FirstOrDefault(x => x.Code == 2164260871U);
                // The first four bytes are read as an Int32. A stored 1 is left alone, so a
                // scenario that would otherwise get 2 keeps 1 if it already holds 1.
                if (value != null && BitConverter.ToInt32(value.Value, 0) != 1) {
                    // For example, LastHero holding 4 becomes 1, and TeamDeathMatch holding 4
                    // becomes 2.
                    var teams = scenario.Code == "LastHero" || scenario.Code == "HungerGames" ? 1 : 2;
                    value.Value = BitConverter.GetBytes(teams);
                    ScenarioParameterData.Update(value);
                }
            }
        }
    }
}
