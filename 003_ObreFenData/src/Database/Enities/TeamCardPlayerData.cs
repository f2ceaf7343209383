/*
 * A link row that puts one player on one team card.
 */
using LiteDB;

namespace ObreFen.Data.Database.Enities
{
    public class TeamCardPlayerData : BaseModel<TeamCardPlayerData>
    {
        [BsonRef]
        public TeamCardData TeamCard { get; set; }
        [BsonRef]
        public PlayerData Player { get; set; }
    }
}
