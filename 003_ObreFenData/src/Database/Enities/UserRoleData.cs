/*
 * A stored user role entity that adds only a role name to its base model.
 */
namespace ObreFen.Data.Database.Enities
{
    public class UserRoleData : BaseModel<UserRoleData>
    {
        public string RoleName { get; set; }
    }
}
