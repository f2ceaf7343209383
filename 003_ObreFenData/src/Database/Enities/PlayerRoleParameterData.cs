/*
 * A role's stored parameter value, linked to its role.
 */
using LiteDB;
using ObreFen.Data.Database.Enities.Base;

namespace ObreFen.Data.Database.Enities
{
    public class PlayerRoleParameterData : ParameterDataBase<PlayerRoleParameterData>
    {
        [BsonRef]
        public PlayerRoleData PlayerRole { get; set; }

        /// <summary>
        /// Copies the code, value and flags onto a new row for the given role; the value array is
        /// shared.
        /// </summary>
        public PlayerRoleParameterData Copy(PlayerRoleData role)
        {
            var copy = CopyValue();
            copy.PlayerRole = role;
            return copy;
        }
    }
}
