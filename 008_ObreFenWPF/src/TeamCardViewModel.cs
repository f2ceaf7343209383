/*
 * Holds a team's entry in a tournament category. The players are kept both as an observable
 * collection and as a list of containers that carry a Number per player. The tournament, category,
 * team, tail flag and player collection are set through SetField. Clone copies the card through
 * the contract constructor and then carries over the containers and the tail flag.
 */
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class TeamCardViewModel : BaseViewModel, ITeamCardContract, IDbDataContract
    {
        public TeamCardViewModel(ITeamCardContract contract)
            : this(contract.Id, contract.Tournament, contract.Category, contract.Team, contract.Players) { }

        public TeamCardViewModel(int id, ITournamentDataContract tournament,
            ICategoryDataContract category, ITeamDataContract team, IPlayerDataContract[] players)
        {
            Id = id;
            Tournament = tournament;
            Category = category;
            Team = team;
            // A null players array gives empty collections rather than null, so Players and
            // PlayerContainers can be used right after construction.
            PlayerList = players == null ? new WpfObservableRangeCollection<IPlayerDataContract>(true)
                : new WpfObservableRangeCollection<IPlayerDataContract>(players, true);
            PlayerContainers = players == null 
                ? new List<TournamentPlayerContainer>()
                : PlayerList.Select(p => new TournamentPlayerContainer(p)).ToList();
        }

        private ITournamentDataContract _tournament;

        public ITournamentDataContract Tournament
        {
            get => _tournament;
            set => SetField(ref _tournament, value);
        }
        private ICategoryDataContract _category;

        public ICategoryDataContract Category
        {
            get => _category;
            set => SetField(ref _category, value);
        }

        private ITeamDataContract _team;

        public ITeamDataContract Team
        {
            get => _team;
            set => SetField(ref _team, value);
        }

        private bool _isTail;

        public bool IsTail
        {
            get => _isTail;
            set => SetField(ref _isTail, value);
        }

        /// <summary>
        /// Returns a new array on each call, so callers get a snapshot that later edits to the
        /// collection do not affect.
        /// </summary>
        public IPlayerDataContract[] Players => PlayerList.ToArray();

        public List<TournamentPlayerContainer> PlayerContainers { get; set; }

        private WpfObservableRangeCollection<IPlayerDataContract> _playerList;

        public WpfObservableRangeCollection<IPlayerDataContract> PlayerList
        {
            get => _playerList;
            set => SetField(ref _playerList, value);
        }

        public int Id { get; set; }

        public TeamCardViewModel Clone()
        {
            // Tournament, category and team references are shared with the original, while the
            // player collection is new. The container list is a new list holding the same
            // container objects, so their Numbers carry over and edits to them show in both cards.
            return new TeamCardViewModel(this)
                   {
                       PlayerContainers = PlayerContainers.ToList(),
                       IsTail = IsTail,
                   };
        }
    }


}
