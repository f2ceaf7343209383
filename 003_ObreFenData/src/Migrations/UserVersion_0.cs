/*
 * Seeds the Administrator and Instructor user roles, then makes user logins unique without regard
 * to letter case.
 */
using LiteDB;
using ObreFen.Data.Database.Enities;
using ObreFen.Data.Processing.Security;
using LiteDB;

namespace ObreFen.Data.Migrations {
    [MigrationVersion(0)]
    public class UserVersion_0 : MigrationBase {
        protected override void ApplyInner() {
            //Roles
            var role = new UserRoleData
            {
                RoleName = "Administrator"
            };
            UserRoleData.Insert(role);

            role = new UserRoleData
            {
                RoleName = "Instructor"
            };
            // The unique index is built over the lowercased Login, so inserting "Admin" when
            // "admin" already exists fails, because both index as "admin".
            UserRoleData.Insert(role);

            //User
            UserData.GetCollection().EnsureIndex("Login", "LOWER($.Login)", true);
        }
    }
}
