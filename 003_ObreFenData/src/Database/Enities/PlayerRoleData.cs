/*
 * A player role of a scenario, with display text, image, and system and deleted flags. Its
 * parameters and localizations are separate rows pointing back to it. Each list is queried on
 * first read and cached until ResetReferencedProperties clears it.
 */
using System.Collections.Generic;
using LiteDB;

namespace ObreFen.Data.Database.Enities
{
    public class PlayerRoleData : BaseModel<PlayerRoleData>
    {
        private List<PlayerRoleParameterData> _parameters;
        private List<PlayerRoleLocalizationData> _localizations;

        public string Code { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string ImagePath { get; set; }
        public bool IsSystem { get; set; }
        /// <summary>
        /// Rows with this flag set stay stored, but ScenarioData.Roles leaves them out.
        /// </summary>
        public bool IsDeleted { get; set; }
        public string LocalizationCode { get; set; }

        [BsonRef]
        public ScenarioData Scenario { get; set; }

        [BsonIgnore]
        public List<PlayerRoleParameterData> Parameters => _parameters ?? (_parameters = PlayerRoleParameterData.GetList(Query.EQ("PlayerRole.$id", Id)));

        [BsonIgnore]
        public List<PlayerRoleLocalizationData> Localizations => _localizations ?? (_localizations = PlayerRoleLocalizationData.GetList(Query.EQ("PlayerRole.$id", Id)));

        /// <summary>
        /// Both caches are cleared together, so the next read of either list queries again.
        /// </summary>
        public override void ResetReferencedProperties()
        {
            _parameters = null;
            _localizations = null;
        }
    }
}
