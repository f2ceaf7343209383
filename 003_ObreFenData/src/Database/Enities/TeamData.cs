/*
 * A stored team with its name, behind the team contract.
 */
using ObreFen.Common;

namespace ObreFen.Data.Database.Enities
{
    public class TeamData : BaseModel<TeamData>, ITeamDataContract
    {
        public string TeamName { get; set; }
    }
}
