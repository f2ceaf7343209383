/*
 * A team's entry in a tournament under a category, with its players gathered through
 * TeamCardPlayerData link rows.
 */
using System.Collections.Generic;
using System.Linq;
using LiteDB;

namespace ObreFen.Data.Database.Enities
{
    public class TeamCardData : BaseModel<TeamCardData>
    {
        private List<PlayerData> _players;

        /// <summary>
        /// Each reference stores only the referenced document's id.
        /// </summary>
        [BsonRef]
        public TournamentData Tournament { get; set; }
        [BsonRef]
        public TeamData Team { get; set; }
        [BsonRef]
        public CategoryData Category { get; set; }

        /// <summary>
        /// The players added to the card through TeamCardPlayerData.
        /// </summary>
        [BsonIgnore]
        public List<PlayerData> Players => _players ?? (_players = TeamCardPlayerData.Include(x => x.Player).GetList(Query.EQ("TeamCard.$id", Id)).Select(x => x.Player).Where(x => x != null).ToList());

        /// <summary>
        /// Forgets the loaded players so the next read rebuilds the list from the link rows.
        /// </summary>
        public override void ResetReferencedProperties()
        {
            _players = null;
        }
    }
}
