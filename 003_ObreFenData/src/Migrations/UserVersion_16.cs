/*
 * Calls the Copy extension once on each weapon whose IsSystem flag is set; the migration makes no
 * other change.
 */
namespace ObreFen.Data.Migrations
{
    using ObreFen.Common.Log;
    using ObreFen.Data.Database.Enities;
    using ObreFen.Data.Extensions;

    [MigrationVersion(16)]
    public class UserVersion_16 : MigrationBase
    {
        protected override void ApplyInner()
        {
            foreach (var weapon in WeaponData.GetList(x => x.IsSystem))
            {
                weapon.Copy();
            }
        }
    }
}
