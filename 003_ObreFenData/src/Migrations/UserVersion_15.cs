/*
 * Strips "Copy" and hyphens from player role display names while keeping names unique among the
 * roles of the same scenario. Roles without a scenario form one group under key 0.
 */
namespace ObreFen.Data.Migrations
{
    using System;
    using System.Linq;

    using ObreFen.Common.Log;
    using ObreFen.Data.Database.Enities;

    [MigrationVersion(15)]
    public class UserVersion_15 : MigrationBase
    {
        protected override void ApplyInner()
        {
            foreach (var group in PlayerRoleData.GetList().GroupBy(r => r.Scenario?.Id ?? 0))
            {
                var myRoles = group.Select(x => x.DisplayName).Distinct().ToList();

                foreach (var role in group.ToList())
                {
                    if (!role.DisplayName.Contains("Copy"))
                    {
                        continue;
                    }

                    var tempName = role.DisplayName.Replace("Copy", "").Replace("-", "");
                    // For example, "KnightCopy" becomes "Knight"; if that name is taken it grows
                    // to "Knight_Copy", then "Knight_Copy_Copy". The Contains check above is
                    // case-sensitive.
                    while (myRoles.Contains(tempName))
                    {
                        tempName += "_Copy";
                    }

                    // Updating the name set lets later roles in this group avoid the new name.
                    myRoles.Remove(role.DisplayName);
                    myRoles.Add(tempName);
                    role.DisplayName = tempName;
                    PlayerRoleData.Update(role);
                }
            }
        }
    }
}
