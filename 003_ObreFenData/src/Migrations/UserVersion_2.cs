/*
 * Creates LiteDB indexes on the statistic records' GameStatistic, Player and TeamStatistic fields,
 * plus one on player phone numbers; the true argument makes that index unique, so two players can
 * no longer share a phone number.
 */
using ObreFen.Data.Database.Enities;
namespace ObreFen.Data.Migrations
{
    [MigrationVersion(0x02)]
    public class UserVersion_2 : MigrationBase
    {
        protected override void ApplyInner()
        {
            PlayerData.GetCollection().EnsureIndex(nameof(PlayerData.PhoneNumber), true);
            TeamStatisticData.GetCollection().EnsureIndex(nameof(TeamStatisticData.GameStatistic), false);
            DeviceGameStatisticData.GetCollection().EnsureIndex(nameof(DeviceGameStatisticData.Player), false);
            DeviceGameStatisticData.GetCollection().EnsureIndex(nameof(DeviceGameStatisticData.TeamStatistic), false);
        }
    }
}
