/*
 * Fills the summary fields of each game statistic record from its team statistics and then saves
 * the record. It sets the team count, each team's color as text in team order, and a player count
 * equal to the total number of devices across all teams.
 */
namespace ObreFen.Data.Migrations
{
    using System;
    using System.Linq;

    using ObreFen.Common.Log;
    using ObreFen.Data.Database.Enities;

    [MigrationVersion(17)]
    public class UserVersion_17 : MigrationBase
    {
        protected override void ApplyInner()
        {
            foreach (var history in GameStatisticData.GetList())
            {
                var teamsStatistics = history.TeamsStatistic;

                var playersCount = teamsStatistics.Sum(x => x.DevicesStatistic.Count);

                history.TeamsCount = teamsStatistics.Count;
                history.TeamsColors = teamsStatistics.Select(x => x.Color.ToString()).ToArray();
                history.PlayersCount = playersCount;

                GameStatisticData.Update(history);
            }
        }
    }
}
