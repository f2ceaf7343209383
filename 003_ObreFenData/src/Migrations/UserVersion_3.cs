/*
 * Points stored scenarios at WPF pack URIs for images built into the application, then removes
 * every scenario whose code is NightWatch along with its roles and parameters. Each image block
 * loads the scenarios that exactly match one code, sets the path and saves each record back. If no
 * record matches, the block does nothing; if several match, each one is updated.
 */
using ObreFen.Data.Database.Enities;
namespace ObreFen.Data.Migrations
{
    [MigrationVersion(0x03)]
    public class UserVersion_3 : MigrationBase
    {
        protected override void ApplyInner()
        {
            // Update is what stores the change, because the assignment only alters the object that
            // was loaded.
            foreach (var scenario in ScenarioData.GetList(LiteDB.Query.EQ(nameof(ScenarioData.Code), "TeamDeathMatch")))
            {
                scenario.ImagePath = "pack://application:,,,/Resources/Images/Scenario/TeamDeathMatch.jpg";
                ScenarioData.Update(scenario);
            }
            foreach (var scenario in ScenarioData.GetList(LiteDB.Query.EQ(nameof(ScenarioData.Code), "PointCapture")))
            {
                scenario.ImagePath = "pack://application:,,,/Resources/Images/Scenario/PointCapture.jpg";
                ScenarioData.Update(scenario);
            }
            foreach (var scenario in ScenarioData.GetList(LiteDB.Query.EQ(nameof(ScenarioData.Code), "RoyalBattle")))
            {
                scenario.ImagePath = "pack://application:,,,/Resources/Images/Scenario/RoyalBattle.jpg";
                ScenarioData.Update(scenario);
            }
            foreach (var scenario in ScenarioData.GetList(LiteDB.Query.EQ(nameof(ScenarioData.Code), "WarOfTheWorlds")))
            {
                scenario.ImagePath = "pack://application:,,,/Resources/Images/Scenario/WarOfTheWorlds.jpg";
                ScenarioData.Update(scenario);
            }
            foreach (var scenario in ScenarioData.GetList(LiteDB.Query.EQ(nameof(ScenarioData.Code), "LastHero")))
            {
                scenario.ImagePath = "pack://application:,,,/Resources/Images/Scenario/LastHero.jpg";
                ScenarioData.Update(scenario);
            }
            foreach (var scenario in ScenarioData.GetList(LiteDB.Query.EQ(nameof(ScenarioData.Code), "VampiresZombies")))
            {
                // The code VampiresZombies maps to the file VampiresZombie.jpg, so a resource by
                // that name, without the final s, must exist.
                scenario.ImagePath = "pack://application:,,,/Resources/Images/Scenario/VampiresZombie.jpg";
                ScenarioData.Update(scenario);
            }
            foreach (var scenario in ScenarioData.GetList(LiteDB.Query.EQ(nameof(ScenarioData.Code), "VampiresWerewolves")))
            {
                scenario.ImagePath = "pack://application:,,,/Resources/Images/Scenario/VampiresWerewolves.jpg";
                ScenarioData.Update(scenario);
            }
            foreach (var scenario in ScenarioData.GetList(LiteDB.Query.EQ(nameof(ScenarioData.Code), "StandoffSport")))
            {
                // The code StandoffSport maps to Standoff.jpg, so the image file names here do not
                // always repeat the scenario codes.
                scenario.ImagePath = "pack://application:,,,/Resources/Images/Scenario/Standoff.jpg";
                ScenarioData.Update(scenario);
            }
            foreach (var scenario in ScenarioData.GetList(LiteDB.Query.EQ(nameof(ScenarioData.Code), "HungerGames")))
            {
                scenario.ImagePath = "pack://application:,,,/Resources/Images/Scenario/HungerGames.jpg";
                ScenarioData.Update(scenario);
            }



            // NightWatch scenarios are taken apart piece by piece. Each role's parameters are
            // deleted by Id, then the role itself, then the scenario's own parameters, and the
            // scenario record last.
            foreach (var scenario in ScenarioData.GetList(LiteDB.Query.EQ(nameof(ScenarioData.Code), "NightWatch")))
            {
                foreach (var role in scenario.Roles)
                {
                    foreach (var roleParameter in role.Parameters)
                    {
                        PlayerRoleParameterData.Delete(roleParameter.Id);
                    }
                    PlayerRoleData.Delete(role.Id);
                }
                foreach (var scenarioParameter in scenario.Parameters)
                {
                    ScenarioParameterData.Delete(scenarioParameter.Id);
                }
                // The scenario goes only after its roles and parameters have been removed from
                // their own collections, using the Ids read from the loaded scenario object.
                ScenarioData.Delete(scenario.Id);
            }
        }
    }
}
