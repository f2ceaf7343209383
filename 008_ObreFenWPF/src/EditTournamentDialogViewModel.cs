/*
 * The name dialog shared by tournaments, teams and categories: one name with the dialog's titles
 * and button caption. The confirmed view model is itself the edited tournament, team or category
 * (Id -1 for a new one).
 */
using System.Windows.Input;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class EditTournamentDialogViewModel : BaseModalViewModel, ITournamentDataContract, ITeamDataContract, ICategoryDataContract
    {
        private string _name;

        public int Id { get; set; }
        public string Name { get => _name; set => SetField(ref _name, value); }
        public string MainTitle { get; set; }
        public string NameTitle { get; set; }
        public string AddButtonCaption { get; set; }

        public string TournamentName => Name;
        public string TeamName => Name;
        public string CategoryName => Name;

        public override void KeyPressed(Key pressed)
        {
            if (pressed == Key.Escape)
            {
                CancelCommand.Execute(this);
            }
        }
    }
}
