/*
 * Gathers the game statistic and the left and right team view models for an all-teams PDF report,
 * and exposes them through properties that assign via SetField. The main constructor copies the
 * game duration when a statistic is given and puts the left team on the left layout. The optional
 * right team goes on the right layout only when the report covers more than one team.
 */
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class AllTeamsPdfViewModel : PdfReportBaseViewModel
    {
        private IGameStatisticDataContract _gameStatistic;
        private TeamStatisticViewModel _leftTeam;
        private TeamStatisticViewModel _rightTeam;
        public AllTeamsPdfViewModel(IGameStatisticDataContract gameStatistic, TeamStatisticViewModel leftTeam, TeamStatisticViewModel rightTeam, bool isSingleTeam)
        {
            _gameStatistic = gameStatistic;
            if (gameStatistic != null)
            {
                GameDuration = gameStatistic.GameDuration;
            }
            _leftTeam = leftTeam;
            // leftTeam must not be null, because its layout is set without a check, unlike
            // rightTeam.
            _leftTeam.LayoutType = ControlLayoutType.Left;


            if (rightTeam != null)
            {
                _rightTeam = rightTeam;
                // In single-team mode the right team keeps whatever layout type it already had.
                if (!isSingleTeam)
                {
                    _rightTeam.LayoutType = ControlLayoutType.Right;
                }
            }
        }

        public AllTeamsPdfViewModel()
        {
        }

        public IGameStatisticDataContract GameStatistic { get => _gameStatistic; set => this.SetField(ref _gameStatistic, value); }
        public TeamStatisticViewModel LeftTeam { get => _leftTeam; set => this.SetField(ref _leftTeam, value); }
        public TeamStatisticViewModel RightTeam { get => _rightTeam; set => this.SetField(ref _rightTeam, value); }
    }
}
