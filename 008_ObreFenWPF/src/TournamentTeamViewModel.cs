/*
 * Holds a tournament team's Id and name for display, and tracks whether the team is selected.
 */
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class TournamentTeamViewModel : BaseViewModel, ITeamDataContract
    {
        private string _teamName;
        private bool _isSelected;

        public TournamentTeamViewModel(ITeamDataContract contract)
        {
            // A null contract leaves Id at 0 and TeamName null.
            if (contract == null)
            {
                return;
            }

            Id = contract.Id;
            TeamName = contract.TeamName;
        }

        public int Id { get; }

        public string TeamName
        {
            get => _teamName;
            set => SetField(ref _teamName, value);
        }

        /// <summary>
        /// Set by TeamViewModel.SelectedTeam when this team is chosen or replaced.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set => SetField(ref _isSelected, value);
        }
    }
}
