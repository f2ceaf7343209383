using ObreFen.Common;
using ObreFen.Data.Database.Enities;

namespace ObreFen.Data.Migrations
{
    /// <summary>
    /// Gives every scenario its Target role, the players the PlayerTarget game finish condition counts, localized in en-US
    /// and ru-RU (the scenario editor shows it only for that condition).
    /// </summary>
    [MigrationVersion(24)]
    public class UserVersion_24 : MigrationBase
    {
        protected override void ApplyInner()
        {
            foreach (var scenario in ScenarioData.GetList())
            {
                var role = new PlayerRoleData
                {
                    Code = PlayerRoleType.Target.ToString(),
                    DisplayName = "Target",
                    ImagePath = "pack://application:,,,/Resources/Images/Roles/custom.jpg",
                    Scenario = scenario
                };
                PlayerRoleData.Insert(role);
                PlayerRoleLocalizationData.Insert(new[]
                {
                    new PlayerRoleLocalizationData { PlayerRole = role, DisplayName = "Target", Description = "Target role", LocalizationCode = "en-US" },
                    new PlayerRoleLocalizationData { PlayerRole = role, DisplayName = "Цель", Description = "Роль цели", LocalizationCode = "ru-RU" }
                });
            }
        }
    }
}
