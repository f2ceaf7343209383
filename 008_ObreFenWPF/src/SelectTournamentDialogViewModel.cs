/*
 * Picks the tournament and category whose team cards the lobby's teams play with.
 */
using System.Linq;
using System.Threading.Tasks;
using ObreFen.Common;
using ObreFen.Service;

namespace ObreFen.WPF
{
    /// <summary>
    /// Only carries the two selections together, and either may be null.
    /// </summary>
    public class TournamentCategoryPair
    {
        public TournamentCategoryPair(ITournamentDataContract tournament, ICategoryDataContract category)
        {
            Tournament = tournament;
            Category = category;
        }

        public ITournamentDataContract Tournament { get; }
        public ICategoryDataContract Category { get; }
    }

    public class SelectTournamentDialogViewModel : BaseModalViewModel
    {
        private ITournamentDataContract[] _tournaments;
        private ICategoryDataContract[] _categories;
        private ITournamentDataContract _selectedTournament;
        private ICategoryDataContract _selectedCategory;

        public SelectTournamentDialogViewModel(IObreFenService service)
        {
            // OK is enabled only while both a tournament and a category are selected. RelayCommand
            // checks this again whenever CommandManager suggests a requery.
            OkCommand = new RelayCommand(o => Close(o, true), o => SelectedTournament != null && SelectedCategory != null);
            // Loading runs on a thread-pool thread, and the constructor returns before it
            // finishes. Tournaments are fetched first, then categories, and the first of each is
            // selected. An empty list leaves its selection null, which keeps OK disabled.
            Task.Run(async () =>
            {
                Tournaments = await service.GetTournaments();
                Categories = await service.GetCategories();
                SelectedTournament = Tournaments.FirstOrDefault();
                SelectedCategory = Categories.FirstOrDefault();
            });
        }

        public ITournamentDataContract[] Tournaments { get => _tournaments; private set => SetField(ref _tournaments, value); }
        public ICategoryDataContract[] Categories { get => _categories; private set => SetField(ref _categories, value); }
        public ITournamentDataContract SelectedTournament { get => _selectedTournament; set => SetField(ref _selectedTournament, value); }
        public ICategoryDataContract SelectedCategory { get => _selectedCategory; set => SetField(ref _selectedCategory, value); }

        /// <summary>
        /// Builds a new pair from the current selections on every read, so it can hold nulls if
        /// read before loading finishes.
        /// </summary>
        public TournamentCategoryPair TournamentCategoryPair => new TournamentCategoryPair(SelectedTournament, SelectedCategory);
    }
}
