/*
 * Removes records left behind by scenarios that no longer exist. It gathers scenario ids from
 * scenario localizations and from non-system roles that have a scenario, and keeps those with no
 * ScenarioData row. It then deletes each role tied to those ids, after first deleting that role's
 * localizations and parameters. Last, it deletes the orphaned scenarios' localizations and
 * parameters.
 */
using System.Collections.Generic;
using System.Linq;
using ObreFen.Data.Database.Enities;

namespace ObreFen.Data.Migrations
{
    [MigrationVersion(21)]
    public class UserVersion_21 : MigrationBase
    {
        protected override void ApplyInner()
        {
            var scenarioIds = BaseModel<ScenarioLocalizationData>.GetList().Select(x => x.Scenario.Id).ToList();
            var systemRoles = BaseModel<PlayerRoleData>.GetList(x => !x.IsSystem && x.Scenario != null).ToList();

            // Union already drops duplicates, so an id found in both sources is checked only once.
            var candidateScenarioIds = systemRoles.Select(x => x.Scenario.Id).Union(scenarioIds).Distinct().ToList();
            var scenarioIdsToDelete = new List<int>();

            foreach (var scenario in candidateScenarioIds)
            {
                var id = scenario;
                // A count of zero means the scenario row is gone. If no id qualifies, every delete
                // query below matches nothing.
                if (BaseModel<ScenarioData>.Count(x => x.Id == id) == 0)
                {
                    scenarioIdsToDelete.Add(id);
                }
            }

            // This query is not limited to non-system roles: any role whose scenario id is in the
            // delete list is removed.
            var rolesToDelete = BaseModel<PlayerRoleData>.GetList(x => scenarioIdsToDelete.Contains(x.Scenario.Id)).ToList();
            foreach (var playerRoleData in rolesToDelete)
            {
                var role = playerRoleData;
                // A role's localizations and parameters are removed before the role itself.
                var playerRoleLocalizationDatas = BaseModel<PlayerRoleLocalizationData>.GetList(x => x.PlayerRole.Id == role.Id).ToList();
                foreach (var playerRoleLocalizationData in playerRoleLocalizationDatas)
                {
                    BaseModel<PlayerRoleLocalizationData>.Delete(playerRoleLocalizationData.Id);
                }

                var parameters = BaseModel<PlayerRoleParameterData>.GetList(x => x.PlayerRole.Id == role.Id).ToList();
                foreach (var parameterData in parameters)
                {
                    BaseModel<PlayerRoleParameterData>.Delete(parameterData.Id);
                }
                BaseModel<PlayerRoleData>.Delete(role.Id);
            }

            var scenarioloc = BaseModel<ScenarioLocalizationData>.GetList(x => scenarioIdsToDelete.Contains(x.Scenario.Id)).ToList();
            foreach (var loc in scenarioloc)
            {
                BaseModel<ScenarioLocalizationData>.Delete(loc.Id);
            }
            var scenarioParameters = BaseModel<ScenarioParameterData>.GetList(x => scenarioIdsToDelete.Contains(x.Scenario.Id)).ToList();
            foreach (var scenarioParameterData in scenarioParameters)
            {
                BaseModel<ScenarioParameterData>.Delete(scenarioParameterData.Id);
            }
        }
    }
}
