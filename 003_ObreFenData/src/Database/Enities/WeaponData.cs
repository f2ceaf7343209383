/*
 * A stored weapon definition: identity, display and localization fields, a numeric weapon type,
 * and a recommended role kept as a LiteDB reference. Its parameter records live in their own
 * collection, are loaded on first access and are cached until ResetReferencedProperties clears the
 * cache.
 */
using System.Collections.Generic;
using LiteDB;

namespace ObreFen.Data.Database.Enities
{
    public class WeaponData : BaseModel<WeaponData>
    {
        private List<WeaponParameterData> _parameters;

        public string Code { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool IsSystem { get; set; }
        public string LocalizationCode { get; set; }
        /// <summary>
        /// (int)ObreFen.Common.WeaponType
        /// </summary>
        public int WeaponType { get; set; }

        [BsonRef]
        public PlayerRoleData RecommendedRole { get; set; }

        [BsonIgnore]
        public List<WeaponParameterData> Parameters => _parameters ?? (_parameters = WeaponParameterData.GetList(Query.EQ("Weapon.$id", Id)));

        public override void ResetReferencedProperties()
        {
            _parameters = null;
        }
    }
}
