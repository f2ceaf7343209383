/*
 * Deletes player role localizations whose role id no longer matches any player role.
 */
namespace ObreFen.Data.Migrations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ObreFen.Data.Database.Enities;

    [MigrationVersion(22)]
    public class UserVersion_22 : MigrationBase
    {
        protected override void ApplyInner()
        {
            // Distinct keeps the Count query below to one call per referenced role id.
            var rolesId = PlayerRoleLocalizationData.GetList().Select(x => x.PlayerRole.Id).Distinct().ToList();

            var invalidRoles = new List<int>();

            foreach (var id in rolesId)
            {
                var count = PlayerRoleData.Count(x => x.Id == id);
                if (count == 0)
                {
                    invalidRoles.Add(id);
                }
            }

            // Deletion runs only after all ids have been checked, and removes every localization
            // for each orphaned id by the localization's own Id.
            foreach (var id in invalidRoles)
            {
                foreach (var invalidRole in
                    PlayerRoleLocalizationData.GetList(x => x.PlayerRole.Id == id))
                {
                    PlayerRoleLocalizationData.Delete(invalidRole.Id);
                }
            }
        }
    }
}
