/*
 * Backs a screen that manages tournaments, teams, categories and the team cards that link them. It
 * keeps an unfiltered list of team cards loaded from the service and shows a filtered copy in
 * TeamCards. Navigating to the view clears the player search and starts four independent reloads.
 * After that, every change to the selected tournament, category or team, or to the search text,
 * rebuilds TeamCards from _allTeamCards through FilterTeamCards. Commands hand their parameters to
 * private handlers, which run dialogs and service calls inside Task.Run and report failures
 * through ModalController. RefreshTournaments, RefreshTeams and RefreshCategories rebuild their
 * collection and restore a selection by id through SyncNotifyExtension.InvokeInUIThread.
 */
using ObreFen.Common;
using ObreFen.Service;
using ObreFen.WPF.Common;
using DotNetKit.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace ObreFen.WPF
{
    public class TournamentsViewModel : NavigationViewModel
    {
        /// <summary>
        /// Service used for every load and change; it stays null when the parameterless constructor
        /// is used.
        /// </summary>
        private readonly IObreFenService _service;
        private string _searchByPlayersString;
        /// <summary>
        /// Every team card from the last RefreshTeamCards, unfiltered. FilterTeamCards always
        /// starts from this list, so additions and removals must be made here as well as in
        /// TeamCards, or they vanish on the next filter pass. It is null until the first
        /// RefreshTeamCards finishes.
        /// </summary>
        private List<TeamCardViewModel> _allTeamCards;

        public RelayCommand AddTournamentCommand { get; set; }
        public RelayCommand EditTournamentCommand { get; set; }
        public RelayCommand DeleteTournamentCommand { get; set; }

        public RelayCommand AddTeamCommand { get; set; }
        public RelayCommand EditTeamCommand { get; set; }
        public RelayCommand DeleteTeamCommand { get; set; }

        public RelayCommand AddCategoryCommand { get; set; }
        public RelayCommand EditCategoryCommand { get; set; }
        public RelayCommand DeleteCategoryCommand { get; set; }

        public RelayCommand AddTeamCardCommand { get; set; }
        public RelayCommand DeleteTeamCardCommand { get; set; }

        public RelayCommand AddPlayerCommand { get; set; }
        public RelayCommand EditPlayerCommand { get; set; }
        public RelayCommand DeletePlayerCommand { get; set; }

        public RelayCommand ExportToPdfCommand { get; set; }

        public RelayCommand UnSelectTournamentCommand { get; set; }
        public RelayCommand UnSelectCategoryCommand { get; set; }
        public RelayCommand UnSelectTeamCommand { get; set; }

        /// <summary>
        /// Filtered view that is bound for display. FilterTeamCards and RefreshTeamCards replace
        /// the instance rather than editing it, so bindings pick up the change through SetField in
        /// the TeamCards setter.
        /// </summary>
        private WpfObservableRangeCollection<TeamCardViewModel> _teamCards = new WpfObservableRangeCollection<TeamCardViewModel>(true);
        private WpfObservableRangeCollection<ITournamentDataContract> _tournaments = new WpfObservableRangeCollection<ITournamentDataContract>();
        private WpfObservableRangeCollection<ITeamDataContract> _teams = new WpfObservableRangeCollection<ITeamDataContract>();
        private WpfObservableRangeCollection<ICategoryDataContract> _categories = new WpfObservableRangeCollection<ICategoryDataContract>();

        /// <summary>
        /// Leaves _service and every command null; only the constructor below wires them.
        /// </summary>
        public TournamentsViewModel() : base(null)
        {
        }

        public TournamentsViewModel(NavigationController navigationController, IObreFenService service) : base(navigationController)
        {
            _service = service;

            // Each command casts its parameter to the contract its handler expects. A parameter of
            // another type arrives as null, and the handlers that check for null then do nothing.
            AddTournamentCommand = new RelayCommand(o => AddTournament());
            EditTournamentCommand = new RelayCommand(o => EditTournament(o as ITournamentDataContract));
            DeleteTournamentCommand = new RelayCommand(o => DeleteTournament(o as ITournamentDataContract));

            AddTeamCommand = new RelayCommand(o => AddTeam());
            EditTeamCommand = new RelayCommand(o => EditTeam(o as ITeamDataContract));
            DeleteTeamCommand = new RelayCommand(o => DeleteTeam(o as ITeamDataContract));

            AddCategoryCommand = new RelayCommand(o => AddCategory());
            EditCategoryCommand = new RelayCommand(o => EditCategory(o as ICategoryDataContract));
            DeleteCategoryCommand = new RelayCommand(o => DeleteCategory(o as ICategoryDataContract));

            AddTeamCardCommand = new RelayCommand(o => AddTeamCard());
            DeleteTeamCardCommand = new RelayCommand(o => DeleteTeamCard(o as ITeamCardContract));

            // EditPlayer and DeletePlayer take the raw parameter because they unpack a two-element
            // array themselves.
            AddPlayerCommand = new RelayCommand(o => AddPlayer(o as ITeamCardContract));
            EditPlayerCommand = new RelayCommand(o => EditPlayer(o));
            DeletePlayerCommand = new RelayCommand(o => DeletePlayer(o));

            ExportToPdfCommand = new RelayCommand(o => ExportToPdf(o as ITeamCardContract));

            // Clearing a selection goes through the property setter, so it also re-runs
            // FilterTeamCards and widens the visible list.
            UnSelectTournamentCommand = new RelayCommand(o => SelectedTournament = null);
            UnSelectCategoryCommand = new RelayCommand(o => SelectedCategory = null);
            UnSelectTeamCommand = new RelayCommand(o => SelectedTeam = null);
        }

        /// <summary>
        /// Shows the service's own failure text under the localized error title.
        /// </summary>
        private void ShowErrorMessage(IResult result)
        {
            var title = LocalizationHelper.GetTitleByKey("Common.Error");
            ModalController.Instance.ShowOkMessage(title, result.Message);
        }

        #region By players

        /// <summary>
        /// Each assignment re-filters the list at once, so typing narrows the cards character by
        /// character.
        /// </summary>
        public string SearchByPlayersString
        {
            get => _searchByPlayersString;
            set
            {
                SetField(ref _searchByPlayersString, value);
                FilterTeamCards();
            }
        }

        /// <summary>
        /// Applies the filters in turn to the lazy _allTeamCards sequence: tournament, then
        /// category, then team, then player name. A null selection skips its filter. For example,
        /// with SelectedTournament Id 1 and query "ann", only cards of tournament 1 stay, and only
        /// those with a player whose name contains "ann" in any letter case.
        /// </summary>
        private void FilterTeamCards()
        {
            var query = _searchByPlayersString;
            var teamCardViewModels = _allTeamCards as IEnumerable<TeamCardViewModel>;


            // Cards whose Tournament is null compare as null and never match a selected
            // tournament.
            if (SelectedTournament != null)
            {
                teamCardViewModels = teamCardViewModels
                    .Where(t => t.Tournament?.Id == SelectedTournament.Id);
            }

            if (SelectedCategory != null)
            {
                teamCardViewModels = teamCardViewModels
                    .Where(t => t.Category?.Id == SelectedCategory.Id);
            }

            if (SelectedTeam != null)
            {
                teamCardViewModels = teamCardViewModels.Where(t => t.Team?.Id == SelectedTeam.Id);
            }

            // Whitespace-only text counts as no query, so clearing the search box shows every card
            // that passes the selection filters.
            if (!string.IsNullOrWhiteSpace(query))
            {
                // Null player lists, null players and null names are skipped rather than throwing.
                // ToList fixes the result here, while the other branches stay deferred until the
                // collection below enumerates them.
                teamCardViewModels = teamCardViewModels.Where(t => t.Players != null && t.Players.Any(p => p != null && p.Name?.IndexOf(query, StringComparison.InvariantCultureIgnoreCase) >= 0)).ToList();
            }

            // This is null only when no filter applied and _allTeamCards has not loaded yet. In
            // that case TeamCards is left as it is.
            if (teamCardViewModels != null)
            {
                TeamCards = new WpfObservableRangeCollection<TeamCardViewModel>(teamCardViewModels, true);
            }
        }

        #endregion


        #region Team card

        public WpfObservableRangeCollection<TeamCardViewModel> TeamCards
        {
            get => _teamCards;
            private set => SetField(ref _teamCards, value);
        }

        /// <summary>
        /// Assigned only in AddTeamCard, from the last visible card.
        /// </summary>
        private ITeamCardContract _selectedTeamCard;

        public ITeamCardContract SelectedTeamCard
        {
            get => _selectedTeamCard;
            private set => SetField(ref _selectedTeamCard, value);
        }

        /// <summary>
        /// Needs a tournament and a team; the category may be null. The checks and the duplicate
        /// test run on the calling thread against the current selections, before the service call
        /// moves to a background task.
        /// </summary>
        private void AddTeamCard()
        {
            SelectedTeamCard = TeamCards.LastOrDefault();

            if (SelectedTournament == null)
            {
                ModalController.Instance.ShowOkMessage(LocalizationHelper.GetTitleByKey("Common.Error"),
                    LocalizationHelper.GetMessageByKey("Tournaments.SelectTournament"));
                return;
            }

            if (SelectedTeam == null)
            {
                ModalController.Instance.ShowOkMessage(LocalizationHelper.GetTitleByKey("Common.Error"),
                    LocalizationHelper.GetMessageByKey("Tournaments.SelectTeam"));
                return;
            }

            // A card is a duplicate when tournament, category and team ids all match. With no
            // category selected, both sides compare as null, so a category-less card for the same
            // tournament and team also counts. The test only looks at the visible, filtered
            // TeamCards.
            if (TeamCards.Any(t =>
                t.Tournament?.Id == SelectedTournament.Id && t.Category?.Id == SelectedCategory?.Id &&
                t.Team?.Id == SelectedTeam.Id))
            {
                ModalController.Instance.ShowOkMessage(LocalizationHelper.GetTitleByKey("Common.Error"),
                    LocalizationHelper.GetMessageByKey("Tournaments.TeamCardAlreadyExists"));
                return;
            }

            Task.Run(async () =>
            {
                // Id -1 marks a card that the service has not stored yet; the stored version comes
                // back in the result.
                TeamCardViewModel newTeamCard = new TeamCardViewModel(-1, SelectedTournament, SelectedCategory,
                    SelectedTeam, new IPlayerDataContract[0]);
                var result = await _service.AddTeamCard(newTeamCard);
                if (result.Ok)
                {
                    // The inserted card is read from ObjectResult.Content. If the result is not an
                    // ObjectResult, or its content is not a card contract, nothing is added
                    // locally, even though the call reported success.
                    var insertedContract = (result as ObjectResult)?.Content as ITeamCardContract;
                    if (insertedContract != null)
                    {
                        var insertedTeamCardViewModel = new TeamCardViewModel(insertedContract);
                        // Inserting at index 0 in both lists puts the new card first now and keeps
                        // it first when FilterTeamCards rebuilds from _allTeamCards.
                        _allTeamCards.Insert(0, insertedTeamCardViewModel);
                        TeamCards.Insert(0, insertedTeamCardViewModel);
                    }
                }
                else
                {
                    ModalController.Instance.ShowOkMessage(
                        LocalizationHelper.GetTitleByKey("Common.Error"), result.Message);
                }
            });
        }

        /// <summary>
        /// The lookup, the confirmation and the delete all run inside the background task. The card
        /// is matched by Id among the visible TeamCards.
        /// </summary>
        private void DeleteTeamCard(ITeamCardContract teamCard)
        {
            _ = Task.Run(async () =>
            {
                var existingTeamCard = TeamCards.FirstOrDefault(t => t.Id == teamCard?.Id);
                if (existingTeamCard == null)
                {
                    ModalController.Instance.ShowOkMessage(
                        LocalizationHelper.GetTitleByKey("Common.Error"),
                        LocalizationHelper.GetMessageByKey("Tournaments.TeamCardNotFound"));
                    return;
                }

                YesNoDialogModel yesNoDialogModel = new YesNoDialogModel(
                    LocalizationHelper.GetTitleByKey("Tournaments.DeleteTeamCard"),
                    LocalizationHelper.GetMessageByKey("Tournaments.DeleteTeamCardConfirmation"));
                var yesNoResult = ModalController.Instance.ShowYesNoMessage(yesNoDialogModel);
                // Any answer other than Yes cancels, including closing the dialog.
                if (yesNoResult != YesNoDialogResult.Yes)
                {
                    return;
                }

                var result = await _service.DeleteTeamCard(existingTeamCard);
                if (result.Ok)
                {
                    // Removed from both lists so a later filter pass does not bring it back. When
                    // the service call fails, nothing changes and no message is shown.
                    _allTeamCards.Remove(existingTeamCard);
                    TeamCards.Remove(existingTeamCard);
                }
            });
        }

        /// <summary>
        /// Opens a player search dialog and adds the chosen player to the given card. A null result
        /// from the dialog means it was cancelled.
        /// </summary>
        private void AddPlayer(ITeamCardContract teamCard)
        {
            var existingTeamCard =
                TeamCards.FirstOrDefault(t => t.Id == teamCard.Id);
            if (existingTeamCard == null)
            {
                return;
            }

            Task.Run(async () =>
            {
                var result = ModalController.Instance.ShowFindPlayerTournamentDialog(_service);
                if (result == null)
                {
                    return;
                }

                // Collects the player ids from every card in the same tournament and category, not
                // only this card. A player can therefore be on just one team card per tournament
                // and category pair. For example, a player already on team A's card in tournament
                // 1, category 2 is refused for team B's card there.
                var existingIds =
                    _allTeamCards.Where(x => (x.Tournament?.Id == teamCard.Tournament?.Id) &&
                                             (x.Category?.Id == teamCard.Category?.Id))
                        .SelectMany(x => x.Players)
                        .Select(x => x.Id).ToArray();
                if (existingIds.Any(p => p == result.Id))
                {
                    var title = LocalizationHelper.GetTitleByKey("Common.Error");
                    var message =
                        LocalizationHelper.GetMessageByKey("Tournaments.PlayerAlreadyExistsInSelectedTeamCard");
                    // After the synchronous error message, the recursive call reopens the search
                    // dialog so the user can pick another player. Cancelling that dialog ends the
                    // loop.
                    ModalController.Instance.ShowOkMessageSync(title, message);
                    AddPlayer(teamCard);
                    return;
                }

                var addPlayerResult =
                    await _service.AddPlayerToTeamCard(existingTeamCard, result);
                if (addPlayerResult.Ok)
                {
                    // On success the player is appended to the card's PlayerList so the card
                    // updates without a reload.
                    existingTeamCard.PlayerList.Add(result);
                }
                else
                {
                    ShowErrorMessage(addPlayerResult);
                }
            });
        }

        /// <summary>
        /// Expects a two-element array holding the player first and the team card second. Any other
        /// shape, type, or a card or player that cannot be found, returns silently.
        /// </summary>
        private void EditPlayer(object data)
        {
            if (data is not Array { Length: 2 } arr)
            {
                return;
            }

            var player = arr.GetValue(0) as IPlayerDataContract;
            if (player == null)
            {
                return;
            }

            var teamCard = arr.GetValue(1) as ITeamCardContract;
            if (teamCard == null)
            {
                return;
            }

            var existingTeamCard = TeamCards.FirstOrDefault(t => t.Id == teamCard?.Id);
            if (existingTeamCard == null)
            {
                return;
            }

            // The player is matched by Id inside the card's current PlayerList, so the edit works
            // on the instance the view shows.
            var existingPlayer = existingTeamCard.PlayerList.FirstOrDefault(p => p.Id == player.Id);
            if (existingPlayer == null)
            {
                return;
            }

            Task.Run(async () =>
            {
                var vm = new PlayerViewModel(_service, existingPlayer);
                // Only a dialog result of true continues. Both a null result and false count as
                // cancel.
                var result = ModalController.Instance.ShowPlayerEditTournamentDialog(vm, false);
                if (result?.DialogResult != true)
                {
                    return;
                }

                var r = await _service.PlayerUpdate(result);
                if (r.Ok)
                {
                    // The list change is marshalled to the UI thread because PlayerList belongs to
                    // a displayed card.
                    SyncNotifyExtension.InvokeInUIThread(() =>
                    {
                        // The index is read before the removal and reused for the insert, so the
                        // edited player keeps its position. For example, an edited third player
                        // goes back to index 2.
                        var index = existingTeamCard.PlayerList.IndexOf(existingPlayer);
                        existingTeamCard.PlayerList.Remove(existingPlayer);
                        existingTeamCard.PlayerList.Insert(index, result);
                    }, DispatcherPriority.Normal, false);
                }
                else
                {
                    ShowErrorMessage(r);
                }
            });
        }

        /// <summary>
        /// Unpacks its parameter the same way as EditPlayer: player at index 0, team card at index
        /// 1. Invalid input returns silently, and no confirmation is asked before removal.
        /// </summary>
        private void DeletePlayer(object data)
        {
            if (data is not Array { Length: 2 } arr)
            {
                return;
            }

            var player = arr.GetValue(0) as IPlayerDataContract;
            if (player == null)
            {
                return;
            }

            var teamCard = arr.GetValue(1) as ITeamCardContract;
            if (teamCard == null)
            {
                return;
            }

            var existingTeamCard = TeamCards.FirstOrDefault(t => t.Id == teamCard?.Id);
            if (existingTeamCard == null)
            {
                return;
            }

            var existingPlayer = existingTeamCard.PlayerList.FirstOrDefault(p => p.Id == player.Id);
            if (existingPlayer == null)
            {
                return;
            }

            _ = Task.Run(async () =>
            {
                // The service gets the card and player exactly as they were passed in; the local
                // removal uses the instances found in TeamCards.
                var result = await _service.RemovePlayerFromTeamCard(teamCard, player);
                if (result.Ok)
                {
                    existingTeamCard.PlayerList.Remove(existingPlayer);
                }
                else
                {
                    ShowErrorMessage(result);
                }
            });
        }

        #endregion


        #region Export

        /// <summary>
        /// With a card given, only that card is exported. Without one, every card currently
        /// visible, after filtering, is exported. An empty set returns without starting an export.
        /// </summary>
        private void ExportToPdf(ITeamCardContract teamCard = null)
        {
            IEnumerable<ITeamCardContract> teamCards = teamCard != null ? new List<ITeamCardContract>() { teamCard } : TeamCards;
            if (teamCards.Count() == 0)
            {
                return;
            }

            // Captures the dispatcher of the thread running the command and passes it to the
            // exporter along with the modal controller.
            var dispatcher = Dispatcher.CurrentDispatcher;
            var modalController = ModalController.Instance;
            // The global:: prefix is needed because inside this class the name ExportToPdf refers
            // to this method, not to the exporter type.
            global::ObreFen.WPF.ExportToPdf.ExportTeamCards(teamCards, dispatcher, modalController);
        }

        #endregion


        #region Tournaments

        public WpfObservableRangeCollection<ITournamentDataContract> Tournaments
        {
            get => _tournaments;
            private set => SetField(ref _tournaments, value);
        }

        /// <summary>
        /// The setter re-filters team cards on every assignment, including the assignments made by
        /// the Refresh methods.
        /// </summary>
        private ITournamentDataContract _selectedTournament;

        public ITournamentDataContract SelectedTournament
        {
            get => _selectedTournament;
            set
            {
                SetField(ref _selectedTournament, value);
                FilterTeamCards();
            }
        }

        private bool _isTournamentsDropDownOpen;

        public bool IsTournamentsDropDownOpen
        {
            get => _isTournamentsDropDownOpen;
            set => SetField(ref _isTournamentsDropDownOpen, value);
        }

        /// <summary>
        /// Reloads tournaments and then selects the one whose Id equals selectedTournamentId.
        /// Callers pass -1 to leave nothing selected, since FirstOrDefault then finds no match
        /// unless a tournament really has Id -1. The returned task completes after the UI-thread
        /// call has been issued.
        /// </summary>
        private Task RefreshTournaments(int selectedTournamentId)
        {
            return Task.Run(async () =>
            {
                var tournamentContracts = await _service.GetTournaments();
                SyncNotifyExtension.InvokeInUIThread(() =>
                {
                    // A new collection instance replaces the old one through the private setter,
                    // so bindings see a change.
                    Tournaments = new WpfObservableRangeCollection<ITournamentDataContract>(tournamentContracts);

                    var selectedTournament =
                        Tournaments.FirstOrDefault(t => t.Id == selectedTournamentId);
                    SelectedTournament = selectedTournament;
                    // Raises the notification again after the setter so that bindings re-read the
                    // selection against the newly built collection.
                    OnPropertyChanged(nameof(SelectedTournament));
                }, DispatcherPriority.Normal, false);
            });
        }

        private void AddTournament()
        {
            // Closes the tournaments drop-down before the modal dialog opens. The tournament Add,
            // Edit and Delete handlers all do the same.
            IsTournamentsDropDownOpen = false;
            Task.Run(async () =>
            {
                var tournamentContract = ModalController.Instance.ShowAddTournamentDialog();
                if (tournamentContract == null)
                {
                    return;
                }

                var result = await _service.AddTournament(tournamentContract);
                if (result.Ok)
                {
                    var insertedContract = (result as ObjectResult)?.Content as ITournamentDataContract;
                    // Selects the newly stored tournament by its returned Id, or clears the
                    // selection (-1) when no contract came back.
                    RefreshTournaments(insertedContract?.Id ?? -1);
                }
                else
                {
                    ShowErrorMessage(result);
                }
            });
        }

        /// <summary>
        /// Opens the edit dialog on the given tournament; a null result from the dialog cancels.
        /// </summary>
        private void EditTournament(ITournamentDataContract tournament)
        {
            if (tournament == null)
            {
                return;
            }

            IsTournamentsDropDownOpen = false;

            Task.Run(async () =>
            {
                var tournamentContract = ModalController.Instance.ShowEditTournamentDialog(tournament);
                if (tournamentContract == null)
                {
                    return;
                }

                var result = await _service.EditTournament(tournamentContract);
                if (result.Ok)
                {
                    // Keeps the edited tournament selected and reloads team cards, because the
                    // cards carry their own tournament objects. RefreshTeamCards also resets
                    // TeamCards to the full, unfiltered list.
                    RefreshTournaments(tournament.Id);
                    RefreshTeamCards();
                }
                else
                {
                    ShowErrorMessage(result);
                }
            });
        }

        /// <summary>
        /// Asks for confirmation first, and calls the service only after a Yes.
        /// </summary>
        private void DeleteTournament(ITournamentDataContract tournament)
        {
            if (tournament == null)
            {
                return;
            }

            IsTournamentsDropDownOpen = false;

            Task.Run(async () =>
            {
                var yesNoDialogTitle = LocalizationHelper.GetTitleByKey("Tournaments.DeleteTournament");
                var yesNoDialogMessage =
                    LocalizationHelper.GetMessageByKey("Tournaments.DeleteTournamentConfirmation");
                YesNoDialogModel yesNoDialogModel = new YesNoDialogModel(yesNoDialogTitle, yesNoDialogMessage);
                var yesNoResult = ModalController.Instance.ShowYesNoMessage(yesNoDialogModel);
                if (yesNoResult != YesNoDialogResult.Yes)
                {
                    return;
                }

                var result = await _service.DeleteTournament(tournament);
                if (result.Ok)
                {
                    // The reloads are awaited one by one: tournaments, teams and categories first,
                    // with no selection, then all team cards. RefreshTeamCards shows the cards
                    // unfiltered, so the final FilterTeamCards applies the current selections and
                    // search text to the fresh list.
                    await RefreshTournaments(-1);
                    await RefreshTeams(-1);
                    await RefreshCategories(-1);
                    await RefreshTeamCards();

                    FilterTeamCards();
                }
                else
                {
                    ShowErrorMessage(result);
                }
            });
        }

        #endregion


        #region Teams

        public WpfObservableRangeCollection<ITeamDataContract> Teams
        {
            get => _teams;
            private set => SetField(ref _teams, value);
        }

        /// <summary>
        /// Like SelectedTournament, every assignment re-filters team cards.
        /// </summary>
        private ITeamDataContract _selectedTeam;

        public ITeamDataContract SelectedTeam
        {
            get => _selectedTeam;
            set
            {
                SetField(ref _selectedTeam, value);
                FilterTeamCards();
            }
        }

        private bool _isTeamsDropDownOpen;

        public bool IsTeamsDropDownOpen
        {
            get => _isTeamsDropDownOpen;
            set => SetField(ref _isTeamsDropDownOpen, value);
        }

        /// <summary>
        /// Same pattern as RefreshTournaments: reload the teams, then select by id on the UI
        /// thread, where -1 means no selection.
        /// </summary>
        private Task RefreshTeams(int selectedTeamId)
        {
            return Task.Run(async () =>
            {
                var teamContracts = await _service.GetTeams();
                SyncNotifyExtension.InvokeInUIThread(() =>
                {
                    Teams = new WpfObservableRangeCollection<ITeamDataContract>(teamContracts);
                    var selectedTeam = Teams.FirstOrDefault(t => t.Id == selectedTeamId);
                    SelectedTeam = selectedTeam;
                    OnPropertyChanged(nameof(SelectedTeam));
                }, DispatcherPriority.Normal, false);
            });
        }

        private void AddTeam()
        {
            // Closes the teams drop-down before the add dialog opens.
            IsTeamsDropDownOpen = false;
            Task.Run(async () =>
            {
                var teamContract = ModalController.Instance.ShowAddTeamDialog();
                if (teamContract == null)
                {
                    return;
                }

                var result = await _service.AddTeam(teamContract);
                if (result.Ok)
                {
                    var insertedContract = (result as ObjectResult)?.Content as ITeamDataContract;
                    // Selects the newly stored team by its returned Id, or clears the selection
                    // when no contract came back.
                    RefreshTeams(insertedContract?.Id ?? -1);
                }
                else
                {
                    ShowErrorMessage(result);
                }
            });
        }

        private void EditTeam(ITeamDataContract team)
        {
            if (team == null)
            {
                return;
            }

            IsTeamsDropDownOpen = false;

            Task.Run(async () =>
            {
                var teamContract = ModalController.Instance.ShowEditTeamDialog(team);
                if (teamContract == null)
                {
                    return;
                }

                var result = await _service.EditTeam(teamContract);
                if (result.Ok)
                {
                    // Keeps the edited team selected and reloads all team cards so they show the
                    // updated team.
                    RefreshTeams(team.Id);
                    RefreshTeamCards();
                }
                else
                {
                    ShowErrorMessage(result);
                }
            });
        }

        /// <summary>
        /// Asks for confirmation, deletes the team, then reloads teams and team cards. The
        /// tournament and category selections are kept.
        /// </summary>
        private void DeleteTeam(ITeamDataContract team)
        {
            if (team == null)
            {
                return;
            }

            IsTeamsDropDownOpen = false;

            Task.Run(async () =>
            {
                var yesNoDialogTitle = LocalizationHelper.GetTitleByKey("Tournaments.DeleteTeam");
                var yesNoDialogMessage = LocalizationHelper.GetMessageByKey("Tournaments.DeleteTeamConfirmation");
                YesNoDialogModel yesNoDialogModel = new YesNoDialogModel(yesNoDialogTitle, yesNoDialogMessage);
                var yesNoResult = ModalController.Instance.ShowYesNoMessage(yesNoDialogModel);
                if (yesNoResult != YesNoDialogResult.Yes)
                {
                    return;
                }

                var result = await _service.DeleteTeam(team);
                if (result.Ok)
                {
                    // Only the team selection is cleared here. The final FilterTeamCards reapplies
                    // the tournament, category and search filters, because RefreshTeamCards left
                    // the list unfiltered.
                    await RefreshTeams(-1);
                    await RefreshTeamCards();

                    FilterTeamCards();
                }
                else
                {
                    ShowErrorMessage(result);
                }
            });
        }

        #endregion

        #region Categories

        public WpfObservableRangeCollection<ICategoryDataContract> Categories
        {
            get => _categories;
            private set => SetField(ref _categories, value);
        }

        /// <summary>
        /// Every assignment re-filters team cards; null means cards of any category are shown.
        /// </summary>
        private ICategoryDataContract _selectedCategory;

        public ICategoryDataContract SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                SetField(ref _selectedCategory, value);
                FilterTeamCards();
            }
        }

        private bool _isCategoryDropDownOpen;

        public bool IsCategoryDropDownOpen
        {
            get => _isCategoryDropDownOpen;
            set => SetField(ref _isCategoryDropDownOpen, value);
        }

        /// <summary>
        /// Same pattern as RefreshTournaments: reload the categories, then select by id on the UI
        /// thread, where -1 means no selection.
        /// </summary>
        private Task RefreshCategories(int selectedCategoryId)
        {
            return Task.Run(async () =>
            {
                var categoryContracts = await _service.GetCategories();
                SyncNotifyExtension.InvokeInUIThread(() =>
                {
                    Categories = new WpfObservableRangeCollection<ICategoryDataContract>(categoryContracts);
                    var selectedCategory = Categories.FirstOrDefault(t => t.Id == selectedCategoryId);
                    SelectedCategory = selectedCategory;
                    OnPropertyChanged(nameof(SelectedCategory));
                }, DispatcherPriority.Normal, false);
            });
        }

        /// <summary>
        /// Loads every card from the service, wraps each in a TeamCardViewModel, and stores the
        /// result as both the master list and a new, unfiltered TeamCards. Unlike the other Refresh
        /// methods, it does not go through InvokeInUIThread.
        /// </summary>
        private Task RefreshTeamCards()
        {
            return Task.Run(async () =>
            {
                var teamCardViewModels = (await _service.GetTeamCards()).Select(t => new TeamCardViewModel(t)).ToList();
                _allTeamCards = teamCardViewModels;
                TeamCards = new WpfObservableRangeCollection<TeamCardViewModel>((teamCardViewModels), true);
            });
        }

        private void AddCategory()
        {
            // Closes the category drop-down before the add dialog opens.
            IsCategoryDropDownOpen = false;
            Task.Run(async () =>
            {
                var categoryContract = ModalController.Instance.ShowAddCategoryDialog();
                if (categoryContract == null)
                {
                    return;
                }

                var result = await _service.AddCategory(categoryContract);
                if (result.Ok)
                {
                    var insertedContract = (result as ObjectResult)?.Content as ICategoryDataContract;
                    // Selects the newly stored category by its returned Id, or clears the
                    // selection when no contract came back.
                    RefreshCategories(insertedContract?.Id ?? -1);
                }
                else
                {
                    ShowErrorMessage(result);
                }
            });
        }

        private void EditCategory(ICategoryDataContract category)
        {
            if (category == null)
            {
                return;
            }

            IsCategoryDropDownOpen = false;
            Task.Run(async () =>
            {
                var categoryContract = ModalController.Instance.ShowEditCategoryDialog(category);
                if (categoryContract == null)
                {
                    return;
                }

                var result = await _service.EditCategory(categoryContract);
                if (result.Ok)
                {
                    // Keeps the edited category selected and reloads all team cards so they show
                    // the updated category.
                    RefreshCategories(category.Id);
                    RefreshTeamCards();
                }
                else
                {
                    ShowErrorMessage(result);
                }
            });
        }

        /// <summary>
        /// Asks for confirmation, deletes the category, then reloads categories and team cards. The
        /// tournament and team selections are kept.
        /// </summary>
        private void DeleteCategory(ICategoryDataContract category)
        {
            if (category == null)
            {
                return;
            }

            IsCategoryDropDownOpen = false;

            Task.Run(async () =>
            {
                var yesNoDialogTitle = LocalizationHelper.GetTitleByKey("Tournaments.DeleteCategory");
                var yesNoDialogMessage =
                    LocalizationHelper.GetMessageByKey("Tournaments.DeleteCategoryConfirmation");
                YesNoDialogModel yesNoDialogModel = new YesNoDialogModel(yesNoDialogTitle, yesNoDialogMessage);
                var yesNoResult = ModalController.Instance.ShowYesNoMessage(yesNoDialogModel);
                if (yesNoResult != YesNoDialogResult.Yes)
                {
                    return;
                }

                var result = await _service.DeleteCategory(category);
                if (result.Ok)
                {
                    // Clears only the category selection. The final FilterTeamCards reapplies the
                    // remaining filters to the freshly loaded, unfiltered list.
                    await RefreshCategories(-1);
                    await RefreshTeamCards();

                    FilterTeamCards();
                }
                else
                {
                    ShowErrorMessage(result);
                }
            });
        }

        #endregion

        #region INavigation

        /// <summary>
        /// Runs each time the view is shown. Clearing the search first runs FilterTeamCards; on the
        /// first visit this changes nothing, because _allTeamCards is still null and no selection
        /// exists.
        /// </summary>
        public override void Navigated(INavigationArguments navigationArgs)
        {
            SearchByPlayersString = string.Empty;

            // The four reloads are started without awaiting, so they run in parallel and can
            // finish in any order. Each Refresh that sets a selection re-filters against whatever
            // _allTeamCards holds at that moment.
            RefreshTournaments(-1);
            RefreshTeams(-1);
            RefreshCategories(-1);
            RefreshTeamCards();
        }

        public override void NavigatedFrom()
        {
        }

        #endregion
    }
}
