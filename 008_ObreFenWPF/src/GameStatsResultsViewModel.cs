/*
 * Backs the WPF screen that shows per-device statistics for one game, grouped by team, and offers
 * export to PDF, file, server, Facebook, VKontakte and email, plus editing of a player's details.
 * Navigation supplies the game. Its team statistics are flattened into one player list, and a team
 * filter is built from the distinct team colours. The default collection view over that list hides
 * rows whose team is not selected. The social and email exports build PDF sheets on the calling
 * thread, then render and publish on a pool thread while the shared modal controller shows an
 * overlay, and they delete their temporary directory afterwards.
 */
using ObreFen.Common;
using ObreFen.Service;
using ObreFen.WPF.Common;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Threading;
using Social.Core;
using VKontakte.Api;
using ObreFen.Common.Models;

namespace ObreFen.WPF
{
    public class GameStatsResultsViewModel : NavigationViewModel
    {
        private readonly IObreFenService _service;

        private ICollectionView _playersStatsView;

        /// <summary>
        /// This is the one list instance the view filter in the navigation constructor is attached
        /// to, so contents are changed through ReplaceRange, Remove and Add rather than by
        /// assigning a new collection.
        /// </summary>
        private WpfObservableRangeCollection<DeviceGameStatisticViewModel> _playersStats = new WpfObservableRangeCollection<DeviceGameStatisticViewModel>(true);

        /// <summary>
        /// Holds one selectable option per team colour present in the game; Navigated replaces the
        /// whole collection for each game.
        /// </summary>
        private WpfObservableRangeCollection<RangeSelectItemModel<TeamValue>> _teamFilter = new WpfObservableRangeCollection<RangeSelectItemModel<TeamValue>>();

        private bool _hasFieldDevicesInGame;

        private GameStatisticViewModel _gameStatsModel;

        private DeviceGameStatisticViewModel _selectedStats;

        public RelayCommand ExportToPdfCommand { get; set; }
        public RelayCommand ExportToFileCommand { get; set; }
        public RelayCommand ExportToServerCommand { get; set; }
        public RelayCommand EditPlayerCommand { get; set; }

        public RelayCommand ExportToFacebookCommand { get; set; }
        public RelayCommand ExportToVKontakteCommand { get; set; }
        public RelayCommand SendEmailCommand { get; set; }

        // constructor for xaml
        public GameStatsResultsViewModel() : base(null)
        {
        }

        /// <summary>
        /// Fills the player list from a data contract without a service, view filter or commands,
        /// so the exports and name editing rely on the navigation constructor instead.
        /// </summary>
        public GameStatsResultsViewModel(IGameStatisticDataContract gameStats) : base(null)
        {
            this.GameStatsModel = new GameStatisticViewModel(gameStats);
            // Cast throws InvalidCastException if any device statistic is not a
            // DeviceGameStatisticViewModel.
            IEnumerable<DeviceGameStatisticViewModel> playersStats = this.GameStatsModel.TeamsStatisticList.SelectMany(x => x.DevicesStatistic).Cast<DeviceGameStatisticViewModel>();
            this._playersStats.ReplaceRange(playersStats);
        }

        public GameStatsResultsViewModel(NavigationController navigationController, IObreFenService service) : base(navigationController)
        {
            _service = service;
            // WPF keeps one default view per collection, so a control bound directly to
            // PlayersStats sees the filter set below.
            _playersStatsView = CollectionViewSource.GetDefaultView(this.PlayersStats);
            this._playersStatsView.Filter = (x) =>
            {
                // The selected team values are recomputed for every item checked. For example, if
                // teams Red and Blue exist and only Red is selected, Blue rows are hidden, and
                // with nothing selected every row is hidden.
                var activeFilters = this.TeamFilter.Where(c => c.IsSelected).Select(d => d.Value).ToArray();
                return ((x is DeviceGameStatisticViewModel && activeFilters.Contains(((DeviceGameStatisticViewModel) x).TeamColor)));
            };

            this.ExportToPdfCommand = new RelayCommand((x) => this.ExportToPdf());
            this.ExportToFileCommand = new RelayCommand((x) => this.ExportToFile());
            this.ExportToServerCommand = new RelayCommand((x) => this.ExportToServer());
            // Unlike the other commands, this one forwards its command parameter to the handler.
            this.EditPlayerCommand = new RelayCommand(this.EditPlayerName);
            this.ExportToFacebookCommand = new RelayCommand((x) => this.ExportToFacebook());
            this.ExportToVKontakteCommand = new RelayCommand((x) => this.ExportToVKontakte());
            this.SendEmailCommand = new RelayCommand((x) => this.SendResultsEmail());
        }

        private void ExportToPdf()
        {
            // CurrentDispatcher returns the dispatcher of the calling thread, so the command must
            // run on the UI thread for the export to render there.
            Dispatcher uidispatcher = Dispatcher.CurrentDispatcher;
            ModalController mvm = ModalController.Instance;
            ObreFen.WPF.ExportToPdf.Export(this.GameStatsModel, this.PlayersStats, this, uidispatcher, mvm);
        }



        private void ExportToFile()
        {
           StatisticProvider.ExportToFile(this.GameStatsModel);
        }

        private void ExportToServer()
        {
            // Passes the current UI language, the shared modal controller for three separate
            // parameters, and the injected service.
            StatisticProvider.ExportToServer(this.GameStatsModel, LanguageManager.Instance.CurrentLanguage, ModalController.Instance, ModalController.Instance, ModalController.Instance, this._service, false);
        }

        

        /// <summary>
        /// Being async void, callers cannot await it, and exceptions after the await are not
        /// returned to the navigation controller. Arguments of any other type are ignored.
        /// </summary>
        public override async void Navigated(INavigationArguments navigationArgs)
        {
            GameStatsResultsNavigationArguments args  = navigationArgs as GameStatsResultsNavigationArguments;
            if (args == null)
            {
                return;
            }

            await _service.GetGameDevicesStatistic(args.GameStats.Id);
            // List, filter and property updates run on the UI thread, which owns the bound
            // collection view.
            SyncNotifyExtension.InvokeInUIThread(() =>
            {
                this.GameStatsModel = args.GameStats;
                IEnumerable<DeviceGameStatisticViewModel> playersStats = 
                    this.GameStatsModel.TeamsStatisticList.SelectMany(x => x.DevicesStatistic).Cast<DeviceGameStatisticViewModel>();
                this._playersStats.ReplaceRange(playersStats);
                this.HasFieldDevicesInGame = this.GameStatsModel.HasFieldDevices;
                // Each distinct team colour becomes one option that starts selected, so all rows
                // show at first. For example, players coloured Red, Red, Blue give two options.
                // Subscribing IsSelectedChanged makes each toggle re-filter the view.
                this.TeamFilter = new WpfObservableRangeCollection<RangeSelectItemModel<TeamValue>>(
                    this.PlayersStats.Select(x => x.TeamColor)
                    .Distinct()
                    .Select(x => 
                    {
                        RangeSelectItemModel<TeamValue> model = new RangeSelectItemModel<TeamValue>(x, true);
                        model.IsSelectedChanged += TeamFilterChanged;
                        return model;
                    }));
                // Replacing the filter collection does not by itself re-run the view filter, so
                // the view is refreshed once here for the newly loaded rows.
                TeamFilterChanged();
            });

            // When the arguments ask for it, the last back-navigation entry is removed after the
            // data has been scheduled for loading.
            if (args.RemoveBackStep)
            {
                _navigationController.RemoveLastBackNavigation();
            }
        }

        public override void NavigatedFrom()
        {
            
        }

        public bool HasFieldDevicesInGame
        {
            get { return this._hasFieldDevicesInGame; }
            set { SetField(ref this._hasFieldDevicesInGame, value); }
        }

        public GameStatisticViewModel GameStatsModel
        {
            get { return this._gameStatsModel; }
            set { SetField(ref this._gameStatsModel, value); }
        }


        public WpfObservableRangeCollection<DeviceGameStatisticViewModel> PlayersStats
        {
            get { return this._playersStats; }
            private set { SetField(ref this._playersStats, value); }
        }

        public WpfObservableRangeCollection<RangeSelectItemModel<TeamValue>> TeamFilter
        {
            get { return this._teamFilter; }
            private set { SetField(ref this._teamFilter, value); }
        }

        public DeviceGameStatisticViewModel SelectedStats
        {
            get { return this._selectedStats; }
            set { SetField(ref this._selectedStats, value); }
        }

        /// <summary>
        /// Refresh re-runs the filter over every item. Raising PlayersStats also lets bindings that
        /// read the list directly update.
        /// </summary>
        private void TeamFilterChanged()
        {
            this._playersStatsView.Refresh();
            this.OnPropertyChanged("PlayersStats");
        }

        public void ExportToFacebook()
        {
            ModalController mvm = ModalController.Instance;
            if(mvm == null)
            {
                return;
            }

            ISocialProgressNotifier progressNotifier  =mvm;
            var systemTempPath = System.IO.Path.GetTempPath();
            // The "N" format gives 32 hex digits without hyphens, so each export gets its own
            // directory and concurrent exports do not share files.
            var tempDirectory = System.IO.Path.Combine(systemTempPath, "renvilix_temp_" + Guid.NewGuid().ToString("N"));
            if (!System.IO.Directory.Exists(tempDirectory))
            {
                System.IO.Directory.CreateDirectory(tempDirectory);
            }

            // Sheets are prepared here on the calling thread. The pool thread only receives the
            // captured dispatcher to render them.
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            ObreFen.WPF.ExportToPdf.GetSheets(new []{GameStatsModel}, PlayersStats, this);
            PdfSheets firstSheets = ObreFen.WPF.ExportToPdf.GetFirstSheets(new[]{GameStatsModel}, this);
            // Runs without being awaited, so the command returns at once while the overlay and
            // indicator report progress.
            Task.Run(async () =>
            {
                try
                {
                    mvm.ShowModalOverlay();
                    progressNotifier.ShowUploadingIndicator();
                    var pubishToVKontakteTitle = LocalizationHelper.GetTitleByKey("Social.PubishToFacebook");
                    var okMessage = LocalizationHelper.GetMessageByKey("Social.PublishOk");
                    var errorMessage = LocalizationHelper.GetMessageByKey("Social.PublishError");
                   
                    SettingsModel settings = SettingsModel.Instance;
                    SocialPublishRequestParameters parameters = new SocialPublishRequestParameters(mvm, mvm, mvm,
                        mvm, mvm, settings, mvm, mvm);

                    // Only the first sheets are rendered as images into the temporary directory.
                    // The Facebook request carries these images and no file name or path.
                    List<string> imageFilePaths = ObreFen.WPF.ExportToPdf.RenderToImages(firstSheets, dispatcher, tempDirectory);
                    var webBrowser = ModalController.Instance.WebBrowser;
                    Facebook.Api.FacebookPublisher publisher = new Facebook.Api.FacebookPublisher(new SocialPublishRequest(null, null, imageFilePaths), parameters, webBrowser);
                    // The loading indicator is hidden before publishing, so it covers only the
                    // rendering step.
                    progressNotifier.HideLoadingIndicator();
                    SocialPublishResponse vkResponse = await publisher.PublishAsync(null, System.Windows.Application.Current.Dispatcher);
                    // Results other than Success and Error show no message.
                    if (vkResponse.Result == SocialPublishResult.Success)
                    {
                        mvm.ShowOkMessage(pubishToVKontakteTitle, okMessage);
                    }

                    if (vkResponse.Result == SocialPublishResult.Error)
                    {
                        mvm.ShowOkMessage(pubishToVKontakteTitle, errorMessage);
                    }
                   
                }
                catch (Exception ex)
                {
                    mvm.ShowOkMessage(LocalizationHelper.ErrorTitle, ex.Message);
                }
                finally
                {
                    // Runs after success, failure or exception. It deletes the directory and its
                    // images recursively. Hiding the indicator again here covers exceptions thrown
                    // before it was hidden above.
                    System.IO.Directory.Delete(tempDirectory, true);
                    progressNotifier.HideLoadingIndicator();
                    mvm.HideModalOverlay();
                }
            });
        }

        public void ExportToVKontakte()
        {
            ModalController mvm = ModalController.Instance;
            if (mvm == null)
            {
                return;
            }

            ISocialProgressNotifier progressNotifier = mvm;
            var systemTempPath = System.IO.Path.GetTempPath();
            var tempDirectory = System.IO.Path.Combine(systemTempPath, "renvilix_temp_" + Guid.NewGuid().ToString("N"));
            if (!System.IO.Directory.Exists(tempDirectory))
            {
                System.IO.Directory.CreateDirectory(tempDirectory);
            }

            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            // Unlike the Facebook export, the full sheets are also prepared here so that a
            // complete PDF can be rendered later, inside the request factory.
            PdfSheets sheets = ObreFen.WPF.ExportToPdf.GetSheets(new[] { GameStatsModel }, PlayersStats, this);
            PdfSheets firstSheets = ObreFen.WPF.ExportToPdf.GetFirstSheets(new[] { GameStatsModel }, this);
            Task.Run(async () =>
            {
                try
                {
                    mvm.ShowModalOverlay();
                    progressNotifier.ShowUploadingIndicator();

                    var pubishToVKontakteTitle = LocalizationHelper.GetTitleByKey("Social.PubishToVkontakte");
                    var okMessage = LocalizationHelper.GetMessageByKey("Social.PublishOk");
                    var errorMessage = LocalizationHelper.GetMessageByKey("Social.PublishError");
                    SettingsModel settings = SettingsModel.Instance;
                    SocialPublishRequestParameters parameters = new SocialPublishRequestParameters(mvm, mvm, mvm,
                        mvm, mvm, settings, mvm, mvm);

                    var webBrowser = ModalController.Instance.WebBrowser;

                    // The publisher gets no request up front. It obtains one from the factory
                    // passed to PublishAsync.
                    VKontaktePublisher publisher = new VKontaktePublisher(null, parameters, webBrowser);

                    List<string> imageFilePaths = ObreFen.WPF.ExportToPdf.RenderToImages(firstSheets, dispatcher, tempDirectory);
                    progressNotifier.HideLoadingIndicator();
                    // The factory renders the full sheets to a PDF in the temporary directory and
                    // builds the request from its name, path and the first-sheet images. If no
                    // file was produced, it shows a message and returns null.
                    SocialPublishResponse vkResponse = await publisher.PublishAsync(() =>
                    {
                        var filePath = ObreFen.WPF.ExportToPdf.RenderToFile(sheets, dispatcher, mvm, tempDirectory, false);
                        if (!File.Exists(filePath))
                        {
                            var cannotGenerateFile = LocalizationHelper.GetTitleByKey("Social.CannotGenerateFile");
                            mvm.ShowOkMessage(pubishToVKontakteTitle, cannotGenerateFile);
                            return null;
                        }

                        var fileName = System.IO.Path.GetFileName(filePath);
                        return new SocialPublishRequest(fileName, filePath, imageFilePaths);
                    }, System.Windows.Application.Current.Dispatcher);
                    if (vkResponse.Result == SocialPublishResult.Success)
                    {
                        mvm.ShowOkMessage(pubishToVKontakteTitle, okMessage);
                    }

                    if (vkResponse.Result == SocialPublishResult.Error)
                    {
                        mvm.ShowOkMessage(pubishToVKontakteTitle, errorMessage);
                    }
                }
                catch (Exception ex)
                {
                    mvm.ShowOkMessage(LocalizationHelper.ErrorTitle, ex.Message);
                }
                finally
                {
                    System.IO.Directory.Delete(tempDirectory, true);
                    progressNotifier.HideLoadingIndicator();
                    mvm.HideModalOverlay();
                }
            });
        }
        
        /// <summary>
        /// SelectedStats must be set before this runs, because it is dereferenced immediately. If
        /// the statistic is linked to a stored player, that record is loaded and edited. Otherwise
        /// the dialog is pre-filled from the names, phone and image recorded for the game.
        /// </summary>
        public async void EditPlayerName(object obj)
        {
            IPlayerDataContract model = null;
            if(this.SelectedStats.Player != null)
            {
                model = await this._service.GetPlayer(this.SelectedStats.Player.Id);
            }

            PlayerClippedViewModel viewModel = new PlayerClippedViewModel(_service, model);
            if(model == null)
            {
                viewModel.NickName = this.SelectedStats.PlayerGameNickName;
                viewModel.Name = this.SelectedStats.PlayerGameName;
                viewModel.PhoneNumber = this.SelectedStats.PlayerPhoneNumber;
                viewModel.ImagePath = this.SelectedStats.PlayerGameImagePath;
            }
            
            // The dialog is shown from a pool thread, and a null result means nothing is saved.
            Task.Run(async () =>
            {
                PlayerClippedViewModel result = ModalController.Instance.ShowPlayerEditClippedDialog(this._service, viewModel);
                if (result != null)
                {
                    IResult changeResult = Result.GenerateSuccess();
                    // The old nickname is read before any update, because it is used later to find
                    // the matching entry in the game model.
                    string prevNickName = this.SelectedStats.PlayerGameNickName;
                    // The stored player record is updated only when the dialog result carries a
                    // database id. Without one, changeResult stays the initial success and only
                    // the game statistic is updated.
                    if(result.PlayerDbId.HasValue)
                    {
                        changeResult = await this._service.PlayerUpdate(result.PlayerDbId.Value, result.Name, result.NickName, result.PhoneNumber);
                    }
                    
                    if(changeResult.Ok)
                    {
                        // Runs only if the player update succeeded, so a failed player update
                        // leaves the game statistic unchanged.
                        changeResult = await this._service.UpdateDeviceGameStatistic(this.SelectedStats.Id, result.NickName, result.Name, result.PhoneNumber, result.PlayerDbId);
                    }

                    if (changeResult.Ok)
                    {
                        // The statistic is reloaded from the service and wrapped with the old team
                        // colour, team name and game player id. The old row is removed and the new
                        // one appended, so the edited player moves to the end of the list and
                        // becomes the selection.
                        IDeviceGameStatisticDataContract statistic = await this._service.GetDeviceStatistic(this.SelectedStats.Id);
                        DeviceGameStatisticViewModel newModel = new DeviceGameStatisticViewModel(this.SelectedStats.TeamColor, this.SelectedStats.TeamName, statistic, this.SelectedStats.GamePlayerId);
                        this.PlayersStats.Remove(this.SelectedStats);
                        this.PlayersStats.Add(newModel);
                        this.SelectedStats = newModel;
                        
                        // The game model's own entry is found by the nickname from before the
                        // edit, and its historical data is updated with the new details.
                        DeviceGameStatisticViewModel globalPlayer = (DeviceGameStatisticViewModel)this.GameStatsModel.TeamsStatistic.SelectMany(x => x.DevicesStatistic).FirstOrDefault(x => x.PlayerGameNickName == prevNickName);
                        globalPlayer.UpdatePlayerGameHistoricalData(result.NickName, result.Name, result.PhoneNumber, result.ImagePath);
                    }
                }
            });
        }

        private void SendResultsEmail()
        {
            ModalController mvm = ModalController.Instance;
            if (mvm == null)
            {
                return;
            }

            ISocialProgressNotifier progressNotifier = mvm;
            var systemTempPath = System.IO.Path.GetTempPath();
            // Unlike the social exports, the directory is only created after recipients are
            // chosen. Cancelling the dialog therefore leaves nothing to delete.
            var tempDirectory = System.IO.Path.Combine(systemTempPath, "renvilix_temp_" + Guid.NewGuid().ToString("N"));
            
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            // Suggested recipients come only from PDF device statistics that have a linked player.
            List<IPlayerDataContract> players = this.GameStatsModel.TeamsStatisticList
                .SelectMany(x => x.DevicesStatisticForPdf)
                .Where(x => x.Player != null)
                .Select(x => x.Player)
                .ToList();
            PdfSheets sheets = ObreFen.WPF.ExportToPdf.GetSheets(new[] { GameStatsModel }, PlayersStats, this);
            Task.Run(async () =>
            {
                try
                {
                    List<string> emails = mvm.ShowEditEmailsListDialog(new EditEmailsListViewModel(players));
                    // A null or empty list from the dialog ends the export without sending. The
                    // finally block still runs.
                    if (emails == null || emails.Count == 0)
                    {
                        return;
                    }
                    // Addresses are joined with semicolons into one recipient string, for example
                    // "a@x;b@y".
                    string emailsStr = string.Join(";", emails);


                    if (!Directory.Exists(tempDirectory))
                    {
                        Directory.CreateDirectory(tempDirectory);
                    }

                    mvm.ShowModalOverlay();
                    mvm.ShowLoadingIndicator();
                    var filePath = ObreFen.WPF.ExportToPdf.RenderToFile(sheets, dispatcher, mvm, tempDirectory, false);
                    if (!File.Exists(filePath))
                    {
                        var cannotGenerateFile = LocalizationHelper.GetTitleByKey("Social.CannotGenerateFile");
                        mvm.ShowOkMessage(LocalizationHelper.ErrorTitle, cannotGenerateFile);
                        return;
                    }

                    // The template is chosen by UI culture name. For example, "en-US" becomes
                    // "en_us", selecting gamestatisticemailtemplate_en_us.html. If that file is
                    // missing, an error is shown and nothing is sent.
                    var cCode = LanguageManager.Instance.CurrentLanguage.Name.Replace('-', '_') .ToLowerInvariant();
                    string bodyFile = Path.Combine(PathManagerVariables.ObrefenTemplatesDirectory, $"gamestatisticemailtemplate_{cCode}.html");
                    if (!File.Exists(bodyFile))
                    {
                        var cannotGenerateFile = LocalizationHelper.GetTitleByKey("Social.CannotGenerateFile");
                        mvm.ShowOkMessage(LocalizationHelper.ErrorTitle, cannotGenerateFile);
                        return;
                    }

                    string body = File.ReadAllText(bodyFile);
                    // The localized subject is formatted with today's date in the current
                    // culture's short date pattern.
                    string subject = string.Format(LocalizationHelper.GetTitleByKey("StatsGameResultsEmailSubjectGame"), DateTime.Now.ToString("d"));
                    // The rendered PDF is attached and the template text is used unchanged as the
                    // body.
                    Email.SendMail(emailsStr, subject, body, "", new[] { filePath });
                }
                catch (Exception ex)
                {
                    mvm.ShowOkMessage(LocalizationHelper.ErrorTitle, ex.Message);
                }
                finally
                {
                    // This checks that the directory exists, because an early return can reach
                    // this point before it was created.
                    if (Directory.Exists(tempDirectory))
                    {
                        System.IO.Directory.Delete(tempDirectory, true);
                    }
                    progressNotifier.HideLoadingIndicator();
                    mvm.HideModalOverlay();
                }
            });
        }

        
    }
}
