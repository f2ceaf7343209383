/*
 * Recomputes each stored game's leader team by summing every team's device rate points, picking
 * the team with the highest total and saving its color on the game.
 */
using System.Linq;
using ObreFen.Common;
using ObreFen.Data.Database.Enities;

namespace ObreFen.Data.Migrations
{
    [MigrationVersion(20)]
    public class UserVersion_20 : MigrationBase
    {
        protected override void ApplyInner()
        {
            var games = BaseModel<GameStatisticData>.GetList().ToList();
            foreach (var game in games)
            {

                var teamPoints = game.TeamsStatistic.Select(x => new
                {
                    Color = x.Color,
                    Rate = x.DevicesStatistic.Sum(y => y.RatePoints)
                });
                var maxPoints = teamPoints.Max(x => x.Rate);
                // On a tie, the first team in TeamsStatistic order wins. For example, totals of 5,
                // 8 and 8 pick the second team.
                var maxTeam = teamPoints.First(x => x.Rate == maxPoints);
                game.LeaderTeamColor = maxTeam.Color;
                BaseModel<GameStatisticData>.Update(game);

            }

        }

    }
}
