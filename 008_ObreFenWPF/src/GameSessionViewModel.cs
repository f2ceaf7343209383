/*
 * Drives the game-session screen. It holds the selected scenario, the current session info and the
 * last game's statistics, and exposes commands that navigate elsewhere or stop the session.
 * Navigated receives or loads the scenario, starts the session-info request and fetches the last
 * game statistic on a worker task. A loop started in the constructor re-announces the session
 * state once a second until the global cancellation token fires. StopSession gathers fiscal data
 * and statistics, finishes the session on the service and the game-state controller, then opens
 * the statistics view.
 */
using System;
using System.Linq;
using ObreFen.Common;
using ObreFen.Service;
using System.Threading.Tasks;
using ObreFen.WPF.Common;
using System.Threading;

namespace ObreFen.WPF
{
    public class GameSessionViewModel : NavigationViewModel
    {
        #region Fields

        private readonly IObreFenService _service;
        /// <summary>
        /// Consulted by PreNavigateBack, and told to finish the session by StopSession only after
        /// the service call returns.
        /// </summary>
        private readonly IGameStateController _gameStateController;

        private IGameSessionInfoProvider _gameSessionInfo;
        private IScenarioDataContract _selectedScenario;
        private IGameStatisticDataContract _lastGameStatistic;
        #endregion

        #region Commands

        public RelayCommand NavigateLastGameStatsCommand { get; set; }
        public RelayCommand StopGameSessionCommand { get; set; }
        public RelayCommand NavigateLobbyCommand { get; set; }
        public RelayCommand NavigateScenariosCommand { get; set; }
        public RelayCommand NavigateStatisticsCommand { get; set; }
        public RelayCommand NavigateSoundsCommand { get; set; }
        public RelayCommand NavigateEditScenarioCommand { get; set; }
        public RelayCommand NavigateOfflineStatsCommand { get; set; }

        #endregion

        #region Constructors

        public GameSessionViewModel(NavigationController navigationController, IObreFenService service, IGameStateController gameStateController)
            : base(navigationController)
        {
            _service = service;
            _gameStateController = gameStateController;

            NavigateLastGameStatsCommand = new RelayCommand(x => OpenLastGameStats());
            StopGameSessionCommand = new RelayCommand(x => StopSession());
            NavigateLobbyCommand = new RelayCommand(x => NavigateLobby());
            NavigateScenariosCommand = new RelayCommand(x => NavigateScenarios());
            NavigateStatisticsCommand = new RelayCommand(o => _navigationController.NavigateGameHistory());
            // The hub keeps the instance it edits, so after a Back move it shows and sends the edited scenario.
            NavigateEditScenarioCommand =
                new RelayCommand(o => _navigationController.NavigateEditScenario((ScenarioItemViewModel)(SelectedScenario = new ScenarioItemViewModel(_navigationController, SelectedScenario, _service))));
            NavigateOfflineStatsCommand =
                new RelayCommand(o => _navigationController.NavigateOfflineStats());
            NavigateSoundsCommand =
                new RelayCommand(o => _navigationController.NavigateSounds());


            // Runs for the life of the application on a pool thread, so these property-change
            // notifications are raised from that thread rather than the UI thread.
            Task.Factory.StartNew(() =>
            {
                while (!App.GlobalCancellationToken.IsCancellationRequested)
                {
                    // Duration is re-announced only while a session has started; a null
                    // GameSessionInfo counts as not started.
                    if (GameSessionInfo?.GameSessionStarted ?? false)
                    {
                        OnPropertyChanged(() => GameSessionDuration);
                    }

                    OnPropertyChanged(() => GameSessionStarted);
                    Thread.Sleep(1000);
                }
            });
        }

        /// <summary>
        /// Passes a null navigation controller and creates no commands or polling loop; _service
        /// and _gameStateController stay null.
        /// </summary>
        public GameSessionViewModel()
            : base(null)
        {
        }

        #endregion

        #region Properties

        public IGameSessionInfoProvider GameSessionInfo
        {
            get { return _gameSessionInfo; }
            set { SetField(ref _gameSessionInfo, value, () => GameSessionInfo); }
        }

        /// <summary>
        /// Both read the provider live, falling back to zero and false until LoadSessionInfo has
        /// set it.
        /// </summary>
        public TimeSpan GameSessionDuration => _gameSessionInfo?.GameSessionDuration ?? TimeSpan.Zero;
        public bool GameSessionStarted => _gameSessionInfo?.GameSessionStarted ?? false;

        public IScenarioDataContract SelectedScenario
        {
            get { return _selectedScenario; }
            set { SetField(ref _selectedScenario, value, () => SelectedScenario); }
        }

        public IGameStatisticDataContract LastGameStatistic
        {
            get { return _lastGameStatistic; }
            set { SetField(ref _lastGameStatistic, value, () => LastGameStatistic); }
        }

        #endregion

        #region Navigation

        public override void Navigated(INavigationArguments navigationArgs)
        {
            var args = navigationArgs as GameSessionNavigationArguments;

            // A scenario carried in the arguments wins; otherwise a forward move loads the last or
            // default scenario from the service.
            if (args == null || args.Scenario == null)
            {
                // A Back move keeps the scenario picked (ScenarioViewModel.NavigatedFrom hands it over first).
                if (!navigationArgs.IsBackNavigation)
                    LoadLastScenario();
            }
            else
            {
                SelectedScenario = args.Scenario;
            }

            // Not awaited, so GameSessionInfo may still hold the previous value when Navigated
            // returns.
            LoadSessionInfo();

            // Blocks a worker thread on the service call and assigns LastGameStatistic from that
            // thread.
            Task.Factory.StartNew(() =>
            {
                var getLastGame = _service.GetLastGameStatistic();
                getLastGame.Wait();
                LastGameStatistic = getLastGame.Result;
            });
        }

        private async Task LoadSessionInfo()
        {
            var gameSessionInfo = await _service.GetCurrentGameSessionInfo();
            GameSessionInfo = gameSessionInfo;
        }

        private void LoadLastScenario()
        {
            // Asks for the scenario by the current UI language's name and blocks the calling
            // thread until it arrives.
            var task = _service.GetLastOrDefaultScenario(LanguageManager.Instance.CurrentLanguage.Name);
            task.Wait();
            SelectedScenario = task.Result;
        }

        public override void NavigatedFrom()
        {

        }
        #endregion

        #region Commands

        /// <summary>
        /// With navigateBack true, fiscal data, session statistics and the statistics view are all
        /// skipped, so FinishCurrentGameSession receives null fiscal stats. Any exception is shown
        /// as an error message, and the loading indicator is hidden in every case.
        /// </summary>
        private async void StopSession(bool navigateBack = false)
        {
            ModalController.Instance.ShowLoadingIndicator();
            try
            {
                IFiscalStatisticDataContract fiscalStats = null;
                IGameSessionStatisticDataContract gameSession = null;
                if (!navigateBack)
                {
                    if (SettingsModel.Instance.ShowFiscalStatsAfterSessionEnd)
                    {
                        // The fiscal dialog runs on a worker thread, and its result lands in
                        // fiscalStats when it closes.
                        await Task.Run(() => fiscalStats = ModalController.Instance.ShowFiscalDataSessionFinish(GameSessionInfo.GameSessionStartTime.Date, GameSessionInfo.PlayersCount, GameSessionInfo.GameSessionDuration, GameSessionInfo.GamesCount));
                    }
                    else
                    {
                        // Without the dialog, a fiscal record is built directly from the session
                        // info with an empty first argument.
                        fiscalStats = new AddFiscalStatisticViewModel("", GameSessionInfo.GameSessionStartTime.Date, GameSessionInfo.PlayersCount, GameSessionInfo.GameSessionDuration, GameSessionInfo.GamesCount);
                    }
                    // Statistics are fetched by the current session id before the session is
                    // finished.
                    gameSession = await _service.GetSessionStatistic(GameSessionInfo.GameSessionId);
                }

                await _service.FinishCurrentGameSession(fiscalStats);
                // Local game state is finished only after the service call has returned without
                // throwing.
                _gameStateController.FinishGameSession();
                if (!navigateBack)
                {
                    var stats = await GameSessionStatisticViewModel.Create(gameSession, _service);
                    _navigationController.NavigateGameStatsSessionView(new GameSessionStatisticNavigationArguments(stats));
                }
            }
            catch (Exception ex)
            {
                ModalController.Instance.ShowOkMessage(LocalizationHelper.ErrorTitle, ex.Message);
            }
            finally
            {
                ModalController.Instance.HideLoadingIndicator();
            }
        }

        private void OpenLastGameStats()
        {
            // Does nothing until the background fetch in Navigated has set LastGameStatistic.
            if (LastGameStatistic == null) return;

            _navigationController.NavigateGameStatsResults(
                new GameStatsResultsNavigationArguments(new GameStatisticViewModel(LastGameStatistic, null)));
        }

        private void NavigateLobby()
        {
            var vm = SelectedScenario as ScenarioItemViewModel; //Нужно для отправки в лобби только именно текущего сценария

            if (vm == null)
                vm = new ScenarioItemViewModel(_navigationController, SelectedScenario, _service);

            _navigationController.NavigateLobby(new LobbyNavigationArguments(vm));

        }

        private void NavigateScenarios()
        {
            // The scenario screen reports its pick through this callback; a null pick keeps the
            // current selection.
            var scenNavigationArgs = new ScenarioNavigationArguments(s =>
            {
                if (s != null)
                    SelectedScenario = s;
            });
            _navigationController.NavigateScenario(scenNavigationArgs);
        }
        #endregion
        #region Overrides of NavigationViewModel

        public override void PreNavigateBack(Action<bool> callback)
        {
            // With the game finished and no devices held, leaving is allowed at once, and a
            // started session is stopped without the fiscal step. StopSession is not awaited, so
            // callback(true) runs while stopping is still under way.
            if (_gameStateController.IsGameFinished && !_gameStateController.HasDevicesUnderControl)
            {
                if (GameSessionInfo?.GameSessionStarted == true)
                {
                    StopSession(true);
                }

                callback(true);
            }
            else
            {
                bool canNavigate = false;
                // The yes/no dialog runs on a worker thread, and callback receives the answer from
                // that thread; a No leaves the session running.
                Task.Run(() =>
                {
                    var result = ModalController.Instance.ShowLocalizedYesNoMessage("ResetGameSessionTitle",
                        "ResetGameSessionConfirmation");

                    canNavigate = result == ObreFen.Common.YesNoDialogResult.Yes;

                    if (canNavigate)
                    {
                        StopSession(true);
                    }

                    callback(canNavigate);
                });
            }
        }

        #endregion
    }
}
