/*
 * A stored tournament entity that adds only a name to its base model.
 */
using ObreFen.Common;

namespace ObreFen.Data.Database.Enities
{
    public class TournamentData : BaseModel<TournamentData>, ITournamentDataContract
    {
        public string TournamentName { get; set; }
    }
}
