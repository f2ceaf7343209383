/*
 * The client base screen: the stored players, filtered by the search text, with add, edit and
 * delete through the player dialogs, and export of the list to a CSV file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CsvHelper;
using Microsoft.Win32;
using ObreFen.Common;
using ObreFen.WPF.Common;
using ObreFen.Service;
using ObreFen.WPF.Common.Csv;

namespace ObreFen.WPF
{
    public class ClientBaseViewModel : NavigationViewModel
    {
        private readonly IObreFenService _service;
        /// <summary>
        /// The unfiltered list from the last load, which both the filter and the export read. It
        /// starts empty, so ExportToCsvCommand begins disabled.
        /// </summary>
        private PlayerViewModel[] _allPlayers = new PlayerViewModel[0];
        /// <summary>
        /// Replaced whole on every filter rather than edited in place. The setter raises a change
        /// so the view picks up the new collection.
        /// </summary>
        private WpfObservableRangeCollection<PlayerViewModel> _players = new WpfObservableRangeCollection<PlayerViewModel>(true);
        private PlayerViewModel _selectedPlayer;
        private string _searchText;

        public ClientBaseViewModel(NavigationController navigationController, IObreFenService service) : base(navigationController)
        {
            _service = service;
            // Add, edit and delete run through Task.Run, so their dialogs and awaited service
            // calls do not hold up the command's caller.
            AddPlayerCommand = new RelayCommand(o => Task.Run(() => EditPlayer(null)));
            EditPlayerCommand = new RelayCommand(o => Task.Run(() => EditPlayer(SelectedPlayer)), o => SelectedPlayer != null);
            DeletePlayerCommand = new RelayCommand(o => Task.Run(DeletePlayer), o => SelectedPlayer != null);
            // Export is enabled when at least one player is loaded, whatever the search text
            // hides.
            ExportToCsvCommand = new RelayCommand(o => ExportToCsv(), o => _allPlayers.Length > 0);
        }

        public RelayCommand AddPlayerCommand { get; }
        public RelayCommand EditPlayerCommand { get; }
        public RelayCommand DeletePlayerCommand { get; }
        public RelayCommand ExportToCsvCommand { get; }

        public WpfObservableRangeCollection<PlayerViewModel> Players
        {
            get => _players;
            private set => SetField(ref _players, value);
        }

        public PlayerViewModel SelectedPlayer
        {
            get => _selectedPlayer;
            set => SetField(ref _selectedPlayer, value);
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                SetField(ref _searchText, value);
                // Every assignment re-filters, even when the value did not change.
                ApplyFilter();
            }
        }

        public override void Navigated(INavigationArguments navigationArguments)
        {
            // Players reload each time the screen is entered. The task is not awaited, so the list
            // fills in when the service answers.
            LoadPlayers();
        }

        public override void NavigatedFrom()
        {
        }

        private async Task LoadPlayers()
        {
            var players = await _service.GetPlayers();
            _allPlayers = players.Select(p => new PlayerViewModel(_service, p)).ToArray();
            ApplyFilter();
        }

        private void ApplyFilter()
        {
            var text = SearchText?.Trim();
            // The trimmed text is matched as a case-insensitive substring of name, nickname, phone
            // or email, so " ann " matches the nickname "Joanna". A null field yields null from
            // ?., and null >= 0 is false, so that field is skipped.
            var players = string.IsNullOrEmpty(text) ? _allPlayers : _allPlayers.Where(p =>
                new[] { p.Name, p.NickName, p.PhoneNumber, p.Email }.Any(x => x?.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) >= 0));
            // Filtered results are ordered by Name.
            Players = new WpfObservableRangeCollection<PlayerViewModel>(players.OrderBy(p => p.Name), true);
        }

        private async Task EditPlayer(PlayerViewModel player)
        {
            // A null result means the dialog was cancelled. The third argument is true when a new
            // player is being added.
            var result = ModalController.Instance.ShowPlayerEditFullDialog(_service, player, player == null);
            if (result == null)
            {
                return;
            }

            IResult saveResult;
            if (player == null)
            {
                var added = await _service.PlayerAdd(result);
                // PlayerAdd returns the added player or null, which is turned into the same
                // IResult that PlayerUpdate returns, so one error path serves both.
                saveResult = added != null ? Result.GenerateSuccess() : Result.GenerateFail(LocalizationHelper.GetMessageByKey("PlayerAddError"));
            }
            else
            {
                saveResult = await _service.PlayerUpdate(result);
            }

            if (!saveResult.Ok)
            {
                ModalController.Instance.ShowOkMessage(LocalizationHelper.ErrorTitle, saveResult.Message);
            }
            // The list reloads after a failed save too, so it shows whatever the service now
            // holds.
            await LoadPlayers();
        }

        private async Task DeletePlayer()
        {
            var player = SelectedPlayer;
            // SelectedPlayer is read once up front, so changing the selection while the
            // confirmation is open does not change which player is deleted.
            if (ModalController.Instance.ShowLocalizedYesNoMessage("ConfirmationTitle", "DeletePlayerConfirmation", player.NickName) != YesNoDialogResult.Yes)
            {
                return;
            }

            var result = await _service.PlayerDelete(player.Id);
            if (!result.Ok)
            {
                ModalController.Instance.ShowOkMessage(LocalizationHelper.ErrorTitle, result.Message);
            }
            await LoadPlayers();
        }

        private void ExportToCsv()
        {
            var dialog = new SaveFileDialog
            {
                DefaultExt = ".csv",
                FileName = $"ObreFen_Clients_{DateTime.Now:yyyy-MM-dd}.csv",
                InitialDirectory = PathManager.GetDesktopDirectory(),
                Filter = "CSV Files (*.csv)|*.csv"
            };
            // ShowDialog returns a nullable bool, and only an explicit true continues.
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // CsvHelper takes its delimiter and number formats from CurrentCulture, so the file
            // follows the user's locale.
            using (var writer = new StreamWriter(dialog.FileName))
            using (var csv = new CsvWriter(writer, CultureInfo.CurrentCulture))
            {
                csv.Context.RegisterClassMap<ClientExportPlayerViewModelMap>();
                // All loaded players are written, not just the filtered ones, with columns set by
                // ClientExportPlayerViewModelMap.
                csv.WriteRecords(_allPlayers);
            }
        }
    }
}
