/*
 * Keeps one pre-built control and view model per screen and swaps them into a single host panel,
 * recording a history of visited screens for going back. Every public Navigate method funnels into
 * the private Navigate. It looks the screen up by control type, notifies the outgoing view model
 * and binds the incoming one, then replaces the panel's child on the UI thread while raising
 * Navigated. NavigateBack asks the current view model for consent before popping the history. The
 * class also owns the results stream window and the terminal log window, keeping at most one of
 * each, and exposes the lobby view model as the game state controller.
 */
using ObreFen.Common;
using ObreFen.Common.Enums;
using ObreFen.Service;
using ObreFen.WPF.Common;
using ObreFen.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ObreFen.WPF
{
    public class NavigationController
    {
        #region Fields

        /// <summary>
        /// Host whose single child is always the current view's control; Navigate clears it before
        /// adding the next one.
        /// </summary>
        private readonly Panel _panel;
        /// <summary>
        /// Registry of every screen, built once in the constructor, so the same control and view
        /// model instances are shown again on each visit.
        /// </summary>
        private List<NavigationModel> _views;
        private NavigationModel _current;
        /// <summary>
        /// Back history used as a stack: Navigate appends the outgoing screen on forward moves and
        /// NavigateBack takes the last entry. Entries are registry items, so one screen can appear
        /// more than once.
        /// </summary>
        private List<NavigationModel> _previous;        
        /// <summary>
        /// Null whenever no stream window is open; the Closed handler and CloseScreenStreamWindow
        /// reset it so the next show creates a new window.
        /// </summary>
        private Window _screenStreamWindow;
        private TerminalLogWindow _terminalLogWindow;

        /// <summary>
        /// Lobby and scenario view models are also kept in fields because Enter handling and
        /// GetGameStateController reach them directly.
        /// </summary>
        private LobbyViewModel _lobbyViewModel;
        private ScenarioViewModel _scenarioViewModel;

        #endregion

        #region Events

        public event Action<NavigationModel> Navigated;

        #endregion

        #region Properties
        public bool BackActionAvailable
        {
            get
            {
                // False on the login and main menu screens, with empty history, or when the
                // current view model vetoes. For example, after Login, then MainView, then
                // Scenario, the history holds Login and MainView, and back is offered only if the
                // scenario view model does not answer false.
                return _current?.IsLoginView == false && _current?.IsMainMenuView == false && _previous?.Count > 0 && CanNavigateBack;
            }
        }
        public bool CanNavigateBack
        {
            get
            {                
                // The view model's CanNavigateBack is a nullable flag: null means no opinion and
                // allows back, true allows it, false blocks it.
                var result = _current.ViewModel.CanNavigateBack != null;
                return result ? _current.ViewModel.CanNavigateBack == true : true;
            }
        }
        public bool ApplicationSettingsAvailable
        {
            get
            {                
                // Also false when there is no current view, because a null compared with false
                // does not match.
                return
                _current?.IsApplicationSettings == false &&
                !_current.IsLoginView;
            }
        }
        public bool CanNavigateLobby => _current != null && (_current.IsScenarioView || _current.IsScenarioEditView);        
        public bool IsReplacingDevice => _current != null && _current.IsLobbyView && _lobbyViewModel.IsReplacing;
        public NavigationModel Current => _current;
        public IObreFenService Service { get; }
        public MainViewModel MainViewModel { get; }
        public ScreenStreamViewModel ScreenStreamViewModel { get; }
        #endregion

        #region Constructors

        public NavigationController(IObreFenService service, AuthenticationManager authenticationManager, Panel panel, MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
            Service = service;
            _panel = panel;            
            // One sound controller is shared by the lobby and the sounds screen, so both act on
            // the same controller instance.
            var environmentSoundController = new EnvironmentSoundController();

            _lobbyViewModel = new LobbyViewModel(this, environmentSoundController, service);
            _scenarioViewModel = new ScenarioViewModel(this, service);

            // Each screen is registered by its control type with a title localization key;
            // Navigate finds screens only by that type, so a type missing here cannot be navigated
            // to.
            _views = new List<NavigationModel>
            {
                new NavigationModel(new LoginControl(), new LoginViewModel(this, authenticationManager), null, true, false, false, false, false, false, false, false),
                new NavigationModel(new RegisterControl(), new RegisterViewModel(this, authenticationManager), null, isRegisterView: true),
                new NavigationModel(new MainViewControl(), new MainViewViewModel(this), null, false, false, true),
                new NavigationModel(new ApplicationSettingsControl(), new ApplicationSettingsViewModel(this), "AppSettingsScreen", false, false, false, false, true),
                new NavigationModel(new SystemSettingsControl(), new SystemSettingsViewModel(this, service), "SettingsScreen", false, false, false, true),                
                new NavigationModel(new ScenarioControl(), _scenarioViewModel, "ScenarioScreen", false, false, false, false, false, true),                
                new NavigationModel(new LobbyControl(), _lobbyViewModel, null, false, true),
                new NavigationModel(new StatisticControl(), new StatisticViewModel(this, service), "StatisticScreen"),               
                new NavigationModel(new EditScenarioControl(), new ScenarioItemViewModel(), "EditScenarioScreen", false, false, false, false, false, false, true),
                new NavigationModel(new ClientBaseControl(), new ClientBaseViewModel(this, service), "EditClientsScreen"),
                new NavigationModel(new GameStatsResultsControl(), new GameStatsResultsViewModel(this, service), "GameResults", false, false, false, false, false, false, false, false),
                new NavigationModel(new GameSessionControl(), new GameSessionViewModel(this, service, _lobbyViewModel), "GameSession", false, false, false, false, false, false, false, false),
                new NavigationModel(new GameSessionResultsControl(), new GameSessionResultsViewModel(this, service), "GameResults", false, false, false, false, false, false, false, false),
                new NavigationModel(new OfflineStatisticControl(), new OfflineStatisticViewModel(this, service), "OfflineStats"),
                new NavigationModel(new TournamentsControl(), new TournamentsViewModel(this, service), "Tournaments.ViewTitle"),
                new NavigationModel(new EnvironmentSoundsControl(), new EnvironmentSoundsViewModel(this, environmentSoundController, service), "Sounds.ViewTitle"),                
                new NavigationModel(new AboutDevicesControl(), new ViewModel.AboutDevicesViewModel(this, service), string.Empty)
            };
            _previous = new List<NavigationModel>();

            ScreenStreamViewModel = new ScreenStreamViewModel(true);

            // Admin access opens the terminal log window at startup and adds the admin screen,
            // which is the only way AdminDebugControl becomes reachable.
            if(SettingsModel.Instance.HasAdminAccess)
            {
                ShowTerminalLogWindow();
                _views.Add(new NavigationModel(new AdminDebugControl(), new AdminDebugViewModel(this, service), "Admin"));
            }
        }

        #endregion

        #region Private Helpers

        /// <summary>
        /// Navigating to the screen already shown does nothing, and its arguments are ignored. A
        /// supplied context replaces the registered view model for good, so later visits to that
        /// screen reuse it. Forward moves push the outgoing screen onto the history; back moves do
        /// not, because NavigateBack has already popped it.
        /// </summary>
        private void Navigate(Type controlType, NavigationViewModel context = null, INavigationArguments navigationArguments = null, bool backNavigation = false)
        {
            var navigationModel = _views.FirstOrDefault(v => v.Type == controlType);
            if (navigationModel == _current)
            {
                return;
            }

            var nextView = navigationModel?.Control;
            if (nextView == null)
            {
                return;
            }

            if (context != null)
            {
                navigationModel.ViewModel = context;
            }

            if (_current != null)
            {
                if (!backNavigation)
                {
                    _previous.Add(_current);
                }

                // The outgoing view model is told and unbound before the incoming one is bound, so
                // the old view is released first.
                _current.ViewModel.NavigatedFrom();
                _current.Unbind();
            }

            _current = navigationModel;
            // Screens opened without arguments still get a base arguments object, so view models
            // can always read View and IsBackNavigation.
            if (navigationArguments == null)
            {
                navigationArguments = new NavigationArgumentsBase();
            }

            navigationArguments.View = navigationModel;
            navigationArguments.IsBackNavigation = backNavigation;

            _current.Bind();
            _current.ViewModel.Navigated(navigationArguments);

            // The brush, the event and the panel swap run on the UI thread so callers on other
            // threads can navigate. Navigated listeners run before the new control is placed in
            // the panel.
            SyncNotifyExtension.InvokeInUIThread(() => {
                BackgroundManager.SetBrush(_current.Control.GetType());
                Navigated?.Invoke(_current);
                _panel.Children.Clear();
                _panel.Children.Add(nextView);
            });
        }

        #endregion

        #region Public Methods

        public void NavigateBack()
        {
            if (!BackActionAvailable)
            {
                return;
            }

            // The current view model decides through the callback, for example after a
            // confirmation; only a true result pops the last history entry and opens it as a back
            // move.
            _current.ViewModel.PreNavigateBack((result) =>
            {
                if(result)
                {
                    var previous = _previous.Last();
                    _previous.RemoveAt(_previous.Count - 1);
                    Navigate(previous.Type, null, null, true);
                }
            });            
        }

        /// <summary>
        /// Shows the given scenario item as the edit screen's view model, replacing the one
        /// registered in the constructor.
        /// </summary>
        public void NavigateEditScenario(ScenarioItemViewModel scenario) => Navigate(typeof(EditScenarioControl), scenario);        
        public void NavigateLogin()
        {
            Navigate(typeof(LoginControl));
        }
        public void NavigateRegister()
        {
            Navigate(typeof(RegisterControl));
        }
        public void NavigateMainView()
        {
            Navigate(typeof(MainViewControl));            
        }
        public void NavigateScenario(ScenarioNavigationArguments scenarioNavigationArguments)
        {
            Navigate(typeof(ScenarioControl), navigationArguments: scenarioNavigationArguments);            
        }
        public void NavigateSystemSettings() => Navigate(typeof(SystemSettingsControl));        
        public void NavigateLobby(LobbyNavigationArguments navigationArguments)
        {
            Navigate(typeof(LobbyControl), navigationArguments: navigationArguments);                        
        }
        public void NavigateSounds() => Navigate(typeof(EnvironmentSoundsControl));        
        /// <summary>
        /// Enter handling: from the scenario list or editor it opens the lobby with the selected
        /// scenario, or does nothing if none is selected; in the lobby it starts or stops the game.
        /// </summary>
        public void NavigateByEnterDependingOnCurrentView ()
        {
            if(Current.IsScenarioEditView)
            {
                ((ScenarioItemViewModel)Current.ViewModel).NavigateLobby();
            }
            else if(Current.IsScenarioView)
            {
                if(_scenarioViewModel.SelectedScenario != null)
                {
                    NavigateLobby(new LobbyNavigationArguments(_scenarioViewModel.SelectedScenario));
                }
            }
            else if(Current.IsLobbyView)
            {
                _lobbyViewModel.StartStopGame();
            }
        }
        public void NavigateDynamicResults() => Navigate(typeof(DynamicResultsControl));
        public void NavigateGameHistory()
        {
            Navigate(typeof(StatisticControl));
        }
                
        public void NavigateGameStatsResults(GameStatsResultsNavigationArguments navigationArguments)
        {                        
            Navigate(typeof(GameStatsResultsControl), navigationArguments: navigationArguments);
        }

        public void NavigateApplicationSettings()
        {            
            Navigate(typeof(ApplicationSettingsControl));
        }
        public void NavigateClientBase() => Navigate(typeof(ClientBaseControl));
        public void NavigateAbout() => Navigate(typeof(AboutDevicesControl));
        /// <summary>
        /// Has an effect only with admin access, since the admin screen is registered only then.
        /// </summary>
        public void NavigateAdminView() => Navigate(typeof(AdminDebugControl));
        public void NavigateGameSessionView(GameSessionNavigationArguments navigationArguments) => Navigate(typeof(GameSessionControl), navigationArguments: navigationArguments);
        public void NavigateGameStatsSessionView(GameSessionStatisticNavigationArguments navigationArguments) => Navigate(typeof(GameSessionResultsControl), navigationArguments: navigationArguments);
        public void NavigateOfflineStats() => Navigate(typeof(OfflineStatisticControl));
        public void NavigateTournaments() => Navigate(typeof(TournamentsControl));

        /// <summary>
        /// Ends the process at once with exit code 1.
        /// </summary>
        public void NavigateExit() => Environment.Exit(1);

        /// <summary>
        /// If the requested screen type differs from the open window's kind, that window is
        /// closed so a window of the new kind is created. An open window of the same kind is only
        /// brought forward; statistic, state and session info reach the shared stream view model
        /// only when a window is created.
        /// </summary>
        public void ShowScreenStreamWindow(DynamicScreenType screenType, GameStatisticViewModel gameStatistic, GameStateType gameState, IGameSessionInfoProvider gameSessionInfo)
        {
            // BigScreen gets the opaque window; any other type gets the transparent one.
            var windowType = screenType == DynamicScreenType.BigScreen ? typeof(ScreenStreamWindow) : typeof(TransparentScreenStreamWindow);            
            if(_screenStreamWindow != null && _screenStreamWindow.GetType().Name != windowType.Name)
            {
                CloseScreenStreamWindow();
            }
            if (_screenStreamWindow != null)
            {
                if (!_screenStreamWindow.IsVisible)
                {
                    _screenStreamWindow.Show();
                }

                if (_screenStreamWindow.WindowState == WindowState.Minimized)
                {
                    _screenStreamWindow.WindowState = WindowState.Normal;
                }

                // Toggling Topmost on and off lifts the window above others without leaving it
                // pinned on top.
                _screenStreamWindow.Activate();
                _screenStreamWindow.Topmost = true;  // important
                _screenStreamWindow.Topmost = false; // important
                _screenStreamWindow.Focus();         // important
            }
            else
            {
                // The window is created by reflection from the chosen type, so both window types
                // need a parameterless constructor.
                _screenStreamWindow = (Window)Activator.CreateInstance(windowType);
                ScreenStreamViewModel.GameStatisticViewModel = gameStatistic;
                ScreenStreamViewModel.GameState = gameState;
                ScreenStreamViewModel.GameSessionInfo = gameSessionInfo;
                _screenStreamWindow.DataContext = ScreenStreamViewModel;
                // Clearing the field on Closed lets a window closed by the user be recreated on
                // the next call.
                _screenStreamWindow.Closed += (s, e) => {
                    _screenStreamWindow = null;
                };
                _screenStreamWindow.WindowState = WindowState.Maximized;
                _screenStreamWindow.Show();
            }
            
        }

        /// <summary>
        /// Uses the same single-instance pattern as the stream window: an open log window is
        /// restored and brought forward, otherwise a new one is created with a view model over the
        /// service.
        /// </summary>
        public void ShowTerminalLogWindow()
        {
            if (_terminalLogWindow != null)
            {
                if (!_terminalLogWindow.IsVisible)
                {
                    _terminalLogWindow.Show();
                }

                if (_terminalLogWindow.WindowState == WindowState.Minimized)
                {
                    _terminalLogWindow.WindowState = WindowState.Normal;
                }

                _terminalLogWindow.Activate();
                _terminalLogWindow.Topmost = true;  // important
                _terminalLogWindow.Topmost = false; // important
                _terminalLogWindow.Focus();         // important
            }
            else
            {                
                _terminalLogWindow = new TerminalLogWindow();
                _terminalLogWindow.DataContext = new TerminalLogViewModel(Service);
                _terminalLogWindow.Closed += (s, e) => {
                    _terminalLogWindow = null;
                };
                _terminalLogWindow.Show();
            }

        }
        

        /// <summary>
        /// Does nothing when no window is open. The window is closed on the UI thread, whatever
        /// thread calls.
        /// </summary>
        public void CloseScreenStreamWindow()
        {
            SyncNotifyExtension.InvokeInUIThread(() =>
            {
                if (_screenStreamWindow == null)
                {
                    return;
                }

                _screenStreamWindow.Close();
                _screenStreamWindow = null;
            }, DispatcherPriority.Send, true);
        }

        /// <summary>
        /// Returns true when the type is not registered. Otherwise it returns true only if the
        /// screen was in the history, and List.Remove drops just its first occurrence.
        /// </summary>
        public bool RemoveControlFromBackNavigation(Type controlType)
        {
            var navigationModel = _views.FirstOrDefault(v => v.Type == controlType);
            if (navigationModel == null)
            {
                return true;
            }

            return _previous.Remove(navigationModel);
        }
        
        /// <summary>
        /// Keeps at least one history entry: with one or none it returns false. For example, a
        /// history of Login, MainView and Scenario becomes Login and MainView.
        /// </summary>
        public bool RemoveLastBackNavigation()
        {
            if(_previous.Count <= 1)
            {
                return false;
            }
            var navigation = _previous.LastOrDefault();
            if(navigation == null)
            {
                return true;
            }

            _previous.RemoveAt(_previous.Count - 1);
            return true;
        }

        /// <summary>
        /// The lobby view model serves as the game state controller that MainViewModel consults
        /// when the app closes.
        /// </summary>
        public IGameStateController GetGameStateController() => _lobbyViewModel;        
        #endregion
    }
}
