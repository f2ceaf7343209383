/*
 * Ties one tournament, category and team to the players listed on a team card.
 */
using ObreFen.Common;
using System.Collections.Generic;
using System.Linq;

namespace ObreFen.WPF
{
    public class MockTeamCard : ITeamCardContract
    {
        public MockTeamCard(int id, ITournamentDataContract tournament, ICategoryDataContract category, ITeamDataContract team, IPlayerDataContract[] players)
        {
            Id = id;
            Tournament = tournament;
            Category = category;
            Team = team;
            // ToList copies the array into a new list, so later changes to the caller's array
            // don't reach PlayerList.
            PlayerList = players.ToList();
        }

        public int Id { get; set; }
        public ITournamentDataContract Tournament { get; set; }
        public ICategoryDataContract Category { get; set; }
        public ITeamDataContract Team { get; set; }
        /// <summary>
        /// Each read builds a new array from PlayerList; editing that array leaves the list
        /// unchanged.
        /// </summary>
        public IPlayerDataContract[] Players => PlayerList.ToArray();
        public List <IPlayerDataContract> PlayerList { get; set; }
    }
}
