/*
 * For every stored scenario, inserts one Default player role that is tied to that scenario and
 * copies its localization code and system flag.
 */
using ObreFen.Common;
using ObreFen.Data.Database.Enities;

namespace ObreFen.Data.Migrations {
    [MigrationVersion(10)]
    public class UserVersion_10 : MigrationBase {
        protected override void ApplyInner() {
            var scenarios = ScenarioData.GetList();
            foreach (var scenario in scenarios) {
                // Only an exact "en-US" code gets the English display name. Any other code,
                // "en-GB" for example, gets the Russian one.
                var role = new PlayerRoleData {
                    Code = PlayerRoleType.Default.ToString(),
                    Description = "",
                    DisplayName = scenario.LocalizationCode == "en-US" ? "Default" : "По умолчанию",
                    IsSystem = scenario.IsSystem,
                    ImagePath =
                        "pack://application:,,,/Resources/Images/Roles/custom.jpg",
                    LocalizationCode = scenario.LocalizationCode,
                    Scenario = scenario
                };
                PlayerRoleData.Insert(role);
            }
        }
    }
}
