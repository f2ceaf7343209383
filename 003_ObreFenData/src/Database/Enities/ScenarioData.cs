/*
 * A scenario with display text, image, flags and a sound shuffle setting. Its parameters and roles
 * are rows that reference it. Each list is queried on first read and cached until
 * ResetReferencedProperties clears it.
 */
using System.Collections.Generic;
using LiteDB;

namespace ObreFen.Data.Database.Enities
{
    public class ScenarioData : BaseModel<ScenarioData>
    {
        private List<ScenarioParameterData> _parameters;
        private List<PlayerRoleData> _roles;

        public string Code { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string ImagePath { get; set; }
        public bool IsSystem { get; set; }
        public bool IsReadOnly { get; set; }
        public string LocalizationCode { get; set; }
        public bool ShuffleSounds { get; set; }

        /// <summary>
        /// Matches parameter rows by their Scenario reference id.
        /// </summary>
        [BsonIgnore]
        public List<ScenarioParameterData> Parameters => _parameters ?? (_parameters = ScenarioParameterData.GetList(Query.EQ("Scenario.$id", Id)));

        /// <summary>
        /// The scenario's roles, without those marked deleted.
        /// </summary>
        [BsonIgnore]
        public List<PlayerRoleData> Roles => _roles ?? (_roles = PlayerRoleData.GetList(Query.And(Query.EQ("Scenario.$id", Id), Query.EQ(nameof(PlayerRoleData.IsDeleted), false))));

        /// <summary>
        /// Clears both lists so the next reads query the database again, and a role marked deleted
        /// since then drops out of Roles.
        /// </summary>
        public override void ResetReferencedProperties()
        {
            _parameters = null;
            _roles = null;
        }
    }
}
