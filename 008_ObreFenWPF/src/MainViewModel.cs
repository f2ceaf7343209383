/*
 * Backs the main window. It builds the navigation controller with its authentication manager and
 * clock, and mirrors each navigation into the title, logo and clock visibility. It exposes the
 * Back and application settings commands, whose availability comes from the controller. Exceptions
 * reported by the log are collected into a list shown through an indicator and a dialog.
 * Initialize must run after construction to open the first screen, and AppCloseConfirmation drives
 * the exit dialogs, stopping a running game and disposing the service before the window may close.
 */
using ObreFen.Common;
using ObreFen.Service;
using ObreFen.WPF.Common;
using ObreFen.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ObreFen.WPF
{
    public class MainViewModel : LocalizedBaseViewModel
    {        
        //WindowChrome.CaptionHeight doesn't work when window state is maximized
        //so it's changed when captions's buttons visibility is changed
        private const double WindowChromeCaptionDefaultHeight = 20;
        private readonly NavigationController _navigationController;
        private IObreFenService _service;        
        private readonly AuthenticationManager _authenticationManager;
        private Visibility _hasAnyExceptionVisibility = Visibility.Collapsed;
        private Guid _serverGuid;
        private FileLog _log;
        private string _versionString;
        private Brush _background = BackgroundManager.CurrentBrush;
        private string _mainTitleLocalizationKey;
        private Visibility _mainLogoVisibility;
        private Visibility _clockLogoVisibility;
        private Visibility _captionButtonsVisibility;
        private double _windowChromeCaptionHeight = WindowChromeCaptionDefaultHeight;
        

        #region Commands

        public RelayCommand BackCommand { get; set; }
        public RelayCommand ApplicationSettingsCommand { get; set; }
        public RelayCommand ShowExceptionListCommand { get; set; }

        #endregion

        public event Action Initialized;
        #region Constructors

        /// <summary>
        /// Uses the server log and no host panel.
        /// </summary>
        public MainViewModel(IObreFenService service) : this(null, LogManager.ServerLog, service) { }

        public MainViewModel(Panel mainPanel, FileLog log, IObreFenService service)
        {                        
            _service = service;
            _log = log;
            // Log handlers are attached first, so exceptions logged while the rest is built
            // already reach ExceptionList.
            _log.ExceptionReceived += Log_ExceptionReceived;
            _log.ExceptionsReset += Log_ExceptionsReset;            
            ExceptionList = new List<Exception>();
            ModalBaseViewModel = new ModalBaseViewModel();
            ModalController.Instance.Initialize(ModalBaseViewModel, _log);
            _authenticationManager = new AuthenticationManager(_service);
            _serverGuid = Guid.NewGuid();
            _navigationController = new NavigationController(_service, _authenticationManager, mainPanel, this);
            _versionString = VersionHelper.GetAssemblyVersionTitle();
            // The same clock view model feeds the stream window, so both show one clock.
            DateTimeClockViewModel = new DateTimeClockViewModel(_navigationController);
            _navigationController.ScreenStreamViewModel.DateTimeClockViewModel = DateTimeClockViewModel;
            // The logo hides on login, register, main menu and lobby; the clock hides only on
            // login.
            _navigationController.Navigated += (NavigationModel m) => {
                MainTitleLocalizationKey = m.TitleLocalizationKey;
                MainLogoVisibility = !m.IsLoginView && !m.IsRegisterView && !m.IsMainMenuView && !m.IsLobbyView ? Visibility.Visible : Visibility.Hidden;                
                ClockVisibility = !m.IsLoginView ? Visibility.Visible : Visibility.Hidden;
            };

            // Availability is read from the controller each time CanExecute is queried.
            BackCommand = new RelayCommand((object o) =>
            {
                _navigationController.NavigateBack();
            }, (c) =>
            {
                return _navigationController.BackActionAvailable;
            });

            ApplicationSettingsCommand = new RelayCommand((object o) =>
            {
                _navigationController.NavigateApplicationSettings();
            }, (c) =>
            {
                return _navigationController.ApplicationSettingsAvailable;
            });

            ShowExceptionListCommand = new RelayCommand((object o) =>
            {
                ShowExceptionBox();
            });

            // Background starts from the manager's current brush and follows every later change.
            BackgroundManager.BackgroundChanged += (Brush b) => {
                Background = b;
            };
            Background = BackgroundManager.CurrentBrush;
        }
        #endregion

        #region PublicMethods
        /// <summary>
        /// Asks whether to stop the game only when a game is running with devices under control;
        /// otherwise it asks a plain exit question. On Yes it shows a loading indicator, stops the
        /// game if chosen, and finishes the service session and the lobby's session. It then checks
        /// the devices, and if any are not stopped and released, a second question decides. The
        /// callback receives whether the app may close, and the service is disposed only when it
        /// may.
        /// </summary>
        public async Task  AppCloseConfirmation(Action<bool> callback)
        {
            bool stopGame = false;
            var gameController = _navigationController.GetGameStateController();
            YesNoDialogResult yesNoDialogResult;
            if (!gameController.IsGameFinished && gameController.HasDevicesUnderControl)
            {
                yesNoDialogResult = ModalController.Instance.ShowLocalizedYesNoMessage("ConfirmationTitle", "ExitAppStopGameMessage");
                stopGame = yesNoDialogResult == YesNoDialogResult.Yes;
            }
            else
            {
                yesNoDialogResult = ModalController.Instance.ShowLocalizedYesNoMessage("ConfirmationTitle", "ExitAppCloseConfirmationMessage");
            }
            
            // A No on the first question returns at once with false, leaving the game and the
            // service untouched.
            var yesResult = yesNoDialogResult == YesNoDialogResult.Yes;
            if (!yesResult)
            {
                callback.Invoke(yesResult);
                return;
            }

            ModalController.Instance.ShowLoadingIndicator();
            if(stopGame)
            {
                gameController.StopGame();
                await gameController.FinishGameExternal();
            }
            await _service.FinishCurrentGameSession(null);
            gameController.FinishGameSession();
            ModalController.Instance.HideLoadingIndicator();
            if (!gameController.CheckAllDevicesStoppedAndReleased())
            {
                yesNoDialogResult = ModalController.Instance.ShowLocalizedYesNoMessage("ConfirmationTitle", "ExitAppCloseUnableToReleaseMessage");
            }
            // Assignment inside the condition: when every device was released, the first Yes still
            // stands and yesResult stays true. Otherwise the answer to the release warning
            // decides; for example, No gives false and the service stays alive.
            if (yesResult = yesNoDialogResult == YesNoDialogResult.Yes)
            {
                _service.Dispose();
            }
            callback.Invoke(yesResult);
        }

        public void RestartService()
        {
            _service.Restart();
        }
        #endregion

        #region Properties

        public Visibility HasAnyExceptionVisibility
        {
            get { return _hasAnyExceptionVisibility; }
            set { SetField(ref _hasAnyExceptionVisibility, value); }
        }

        public ModalBaseViewModel ModalBaseViewModel { get; }

        public DateTimeClockViewModel DateTimeClockViewModel { get; }

        public List<Exception> ExceptionList { get; }

        public bool CanNavigateLobby => _navigationController.CanNavigateLobby;
        public bool IsReplacingDevice => _navigationController.IsReplacingDevice;
        #endregion

        #region EventHandlers

        /// <summary>
        /// Each logged exception is kept and a change notification is raised for the list, since
        /// List&lt;T&gt; notifies nobody by itself.
        /// </summary>
        private void Log_ExceptionReceived(Exception ex)
        {
            ExceptionList.Add(ex);
            OnPropertyChanged(nameof(ExceptionList));
            HasAnyExceptionVisibility = Visibility.Visible;
        }

        private void Log_ExceptionsReset()
        {
            ExceptionList.Clear();
            OnPropertyChanged(nameof(ExceptionList));
            HasAnyExceptionVisibility = Visibility.Collapsed;
        }
        #endregion

        /// <summary>
        /// Opens registration when the service reports no users, otherwise the login screen.
        /// Command availability is rechecked before and after, so the Back and settings buttons
        /// match the first screen.
        /// </summary>
        public async Task Initialize()
        {
            InvalidateRequerySuggested();

            if (await _service.HasAnyUsers())
            {
                NavigateLogin();
            }
            else
            {
                NavigateRegister();
            }

            InvalidateRequerySuggested();
            Initialized?.Invoke();
        }

        /// <summary>
        /// Opens the lobby without a preselected scenario, and only from the scenario list or
        /// editor.
        /// </summary>
        public void NavigateLobby()
        {
            if (CanNavigateLobby)
            {
                _navigationController.NavigateLobby(new LobbyNavigationArguments(null));
            }
        }
        
        public void NavigateByEnterDependingOnCurrentView()
        {
            _navigationController?.NavigateByEnterDependingOnCurrentView();
        }

        /// <summary>
        /// Ignored while a modal dialog is open, so a back request does not change the screen under
        /// it.
        /// </summary>
        public void NavigateBack()
        {
            if(!ModalController.Instance.IsModalOpen)
            {
                _navigationController.NavigateBack();
            }
        }

        private void ShowExceptionBox()
        {
            ModalController.Instance.ShowExceptionDialog(ExceptionList);
        }

        public void InvalidateRequerySuggested()
        {
            // Runs on the UI thread at Send, the dispatcher's highest priority, so command states
            // refresh ahead of other queued work.
            SyncNotifyExtension.InvokeInUIThread(() => 
            {
                CommandManager.InvalidateRequerySuggested();
            }, DispatcherPriority.Send, true);
        }

        public void NavigateMainView()
        {
            _navigationController.NavigateMainView();
        }

        public void NavigateLogin()
        {
            _navigationController.NavigateLogin();
        }

        public void NavigateRegister()
        {
            _navigationController.NavigateRegister();
        }

        public void ShowCaptionButtons()
        {
            CaptionButtonsVisibility = Visibility.Visible;
            WindowChromeCaptionHeight = WindowChromeCaptionDefaultHeight;
        }

        /// <summary>
        /// A zero caption height means no part of the window acts as a title bar for dragging while
        /// the buttons are hidden.
        /// </summary>
        public void HideCaptionButtons()
        {
            CaptionButtonsVisibility = Visibility.Collapsed;
            WindowChromeCaptionHeight = 0;
        }
    
        public string VersionString
        {
            get { return _versionString; }
            set { SetField(ref _versionString, value); }
        }
        
        public Brush Background 
        {
            get { return _background; }
            set { SetField(ref _background, value); }
        }

        public string MainTitleLocalizationKey 
        {
            get { return _mainTitleLocalizationKey; }
            // Raises a change for MainTitle too, as it is computed from the key.
            set { SetField(ref _mainTitleLocalizationKey, value, nameof(MainTitleLocalizationKey), nameof(MainTitle)); }
        }

        public string MainTitle => LocalizationHelper.GetTitleByKey(MainTitleLocalizationKey);

        public Visibility MainLogoVisibility
        {
            get { return _mainLogoVisibility; }
            set { SetField(ref _mainLogoVisibility, value); }
        }        
                
        public Visibility ClockVisibility
        {
            get { return _clockLogoVisibility; }
            set { SetField(ref _clockLogoVisibility, value); }
        }

        public Visibility CaptionButtonsVisibility
        {
            get { return _captionButtonsVisibility; }
            set { SetField(ref _captionButtonsVisibility, value); }
        }

        public double WindowChromeCaptionHeight
        {
            get { return _windowChromeCaptionHeight; }
            set { SetField(ref _windowChromeCaptionHeight, value); }
        }
    }
}
