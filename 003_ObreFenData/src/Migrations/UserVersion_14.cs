/*
 * Changes role image paths to .png, skipping paths that end in custom.jpg, and saves each role it
 * touches.
 */
namespace ObreFen.Data.Migrations
{
    using System;

    using ObreFen.Common.Log;
    using ObreFen.Data.Database.Enities;

    [MigrationVersion(14)]
    public class UserVersion_14 : MigrationBase
    {
        protected override void ApplyInner()
        {
            foreach (var role in PlayerRoleData.GetList())
            {
                if (!role.ImagePath.EndsWith("custom.jpg"))
                {
                    // Replace changes every .jpg occurrence in the path, not only the extension; a
                    // path with none is still saved, unchanged.
                    role.ImagePath = role.ImagePath.Replace(".jpg", ".png");

                    PlayerRoleData.Update(role);
                }
            }
        }
    }
}
