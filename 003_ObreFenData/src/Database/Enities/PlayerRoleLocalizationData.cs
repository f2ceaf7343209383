/*
 * A role's display name and description in one language, tied to its role.
 */
using LiteDB;
using ObreFen.Data.Database.Enities.Base;

namespace ObreFen.Data.Database.Enities
{
    public class PlayerRoleLocalizationData : LocalizationDataBase<PlayerRoleLocalizationData>
    {
        [BsonRef]
        public PlayerRoleData PlayerRole { get; set; }
    }
}
