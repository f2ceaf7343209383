/*
 * Shows, hides and waits on the app's modal dialogs by passing view models to a shared
 * ModalBaseViewModel, which Initialize must supply before any other call. The fire-and-forget
 * members call Show, and each pairs with a Hide that removes every control of that type. The
 * blocking members call ShowDialog with a factory that turns the view model's final state into the
 * returned value, where null usually means cancelled. The editor dialogs reopen themselves after
 * showing an error whenever their view model reports a failed result. The progress bar keeps its
 * current view model in a field, so later value updates and the cancel event reach it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using ObreFen.Common;
using ObreFen.Service;
using ObreFen.WPF.View.Controls;
using ObreFen.WPF.View.Modal.Dialogs.EditSessionGameData;
using Social.Core;

namespace ObreFen.WPF
{
    /// <summary>
    /// One object serves all of these notifier and receiver interfaces, so social sign-in, progress
    /// reporting and the editors all drive the same modal layer; Instance hands out a lazily
    /// created shared copy.
    /// </summary>
    public class ModalController : IVisualNotificator, ISocialVisualNotifier, ILoginReceiver, ISocialLoginReceiver, ISocialGroupIdReceiver, ISocialTwoFactorCodeReceiver, ISocialCommentReceiver, ISocialProgressNotifier, IProgressNotifyModel, ISocialAuthorizationAssistant
    {
        /// <summary>
        /// False both when nothing is shown and before Initialize has run, because of the
        /// null-conditional chain.
        /// </summary>
        public bool IsModalOpen { get { return ModalBaseViewModel?.HasAnyControls ?? false; } }

        private FileLog _log;
        private static ModalController _instance;
        private CircularProgressBarDialogViewModel _currentProgressBar;
        private WebBrowserDialogViewModel _currentWebBrowserDialogViewModel;
        /// <summary>
        /// Players fetched by the latest clipped player edit; this is refreshed on every call and
        /// every retry of that dialog.
        /// </summary>
        private IPlayerDataContract[] _cachedPlayers;

        public static ModalController Instance
        {
            get
            {
                // Created on first access; later calls return the same object.
                if (_instance == null)
                {
                    _instance = new ModalController();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The browser is built once here, and every authorization view shows this same control;
        /// its vertical scroll bar is switched off through the attached ScrollViewer property.
        /// </summary>
        public ModalController()
        {
            WebBrowser = new WebBrowser();
            ScrollViewer.SetVerticalScrollBarVisibility(WebBrowser, ScrollBarVisibility.Disabled);
        }

        public ModalBaseViewModel ModalBaseViewModel { get; private set; }

        /// <summary>
        /// Must run before any Show or Hide member, since they all dereference ModalBaseViewModel
        /// without a null check.
        /// </summary>
        public void Initialize(ModalBaseViewModel modalBaseViewModel, FileLog log)
        {
            ModalBaseViewModel = modalBaseViewModel;
            _log = log;
        }

        #region IVisualNotifier implementation

        /// <summary>
        /// Adds an overlay without waiting; HideModalOverlay removes every overlay at once.
        /// </summary>
        public void ShowModalOverlay()
        {
            var controlViewModel = new ModalOverlayViewModel();
            ModalBaseViewModel.Show<ModalOverlayControl>(controlViewModel);
        }

        public void HideModalOverlay()
        {
            ModalBaseViewModel.HideControlsOfType<ModalOverlayControl>();
        }

        /// <summary>
        /// Looks up the title and message by key and formats only when arguments are passed, so a
        /// message holding literal braces is shown as is instead of throwing FormatException. For
        /// example, "Saved {0} games" with the argument "3" gives "Saved 3 games".
        /// </summary>
        public void ShowLocalizedOkMessage(string titleKey, string messageKey, params string[] messageArgs)
        {
            var title = LocalizationHelper.GetTitleByKey(titleKey);
            var message = LocalizationHelper.GetMessageByKey(messageKey);
            if (messageArgs.Length > 0)
            {
                message = string.Format(message, messageArgs);
            }
            ShowOkMessage(title, message);
        }

        public void ShowOkMessage(string title, string message)
        {
            ShowOkMessage(title, message, false);
        }

        public void ShowOkMessageSync(string title, string message) => ShowOkMessageSync(title, message, false);

        /// <summary>
        /// Non-blocking; copyable is passed through unchanged as CanCopy.
        /// </summary>
        public void ShowOkMessage(string title, string message, bool copyable)
        {
            var controlViewModel = new OkDialogViewModel { Title = title, Message = message, CanCopy = copyable };
            ModalBaseViewModel.Show<OkDialogControl>(controlViewModel);
        }

        /// <summary>
        /// Removes every OK dialog currently shown, not only the latest one.
        /// </summary>
        public void HideOkMessage()
        {
            ModalBaseViewModel.HideControlsOfType<OkDialogControl>();
        }


        /// <summary>
        /// Blocking variant: it returns success when the view model's DialogResult is true, and
        /// otherwise a failed result with the text "Cancelled by user".
        /// </summary>
        public IResult ShowOkMessageSync(string title, string message, bool copyable)
        {
            var viewModel = new OkDialogViewModel { Title = title, Message = message, CanCopy = copyable };
            var result = ModalBaseViewModel.ShowDialog<IResult, OkDialogControl>(viewModel,
                () => viewModel.DialogResult ? Result.GenerateSuccess() : Result.GenerateFail("Cancelled by user"));
            return result;
        }

        /// <summary>
        /// Uses the same key lookup and optional formatting as ShowLocalizedOkMessage, then asks
        /// through ShowYesNoMessage.
        /// </summary>
        public YesNoDialogResult ShowLocalizedYesNoMessage(string titleKey, string messageKey, params string[] messageArgs)
        {
            var title = LocalizationHelper.GetTitleByKey(titleKey);
            var message = LocalizationHelper.GetMessageByKey(messageKey);
            if (messageArgs.Length > 0)
            {
                message = string.Format(message, messageArgs);
            }
            var model = new YesNoDialogModel(title, message);
            return ShowYesNoMessage(model);
        }

        /// <summary>
        /// Copies the model's captions into a fresh view model; any close that leaves DialogResult
        /// false counts as No.
        /// </summary>
        public YesNoDialogResult ShowYesNoMessage(YesNoDialogModel message)
        {
            var viewModel = new YesNoDialogViewModel
            {
                Title = message.Title,
                Message = message.Message,
                YesButtonCaption = message.YesButtonCaption,
                NoButtonCaption = message.NoButtonCaption
            };
            var result = ModalBaseViewModel.ShowDialog<YesNoDialogResult, YesNoDialogControl>(viewModel, () =>
            viewModel.DialogResult ? YesNoDialogResult.Yes : YesNoDialogResult.No);
            return result;
        }

        /// <summary>
        /// Gives callers three outcomes: null when cancelled, an empty string when confirmed with
        /// no text (a null Message becomes ""), and otherwise the typed text.
        /// </summary>
        public string ShowInputDialog(string title)
        {
            var viewModel = new InputDialogViewModel
            {
                Title = title
            };

            var result = ModalBaseViewModel.ShowDialog<string, InputDialogControl>(viewModel,
                () => viewModel.DialogResult ? viewModel.Message ?? string.Empty : null);
            return result;
        }

        /// <summary>
        /// Maps the null from ShowInputDialog to a cancelled result, and any string, even an empty
        /// one, to an OK result.
        /// </summary>
        public InputDialogResult ShowGroupIdInputDialog()
        {
            var title = LocalizationHelper.GetTitleByKey("Social.EnterVkGroupId");
            var result = ShowInputDialog(title);
            var resModel = result == null ?
                InputDialogResult.GenerateCancelled() :
                InputDialogResult.GenerateOk(result);
            return resModel;
        }

        /// <summary>
        /// Both prompts go through GetMessageByKey. After a rejected code, the invalid-code text
        /// replaces the normal prompt; for example, lastCodeWasInvalid true shows the
        /// InvalidTwoFactorVerificationCode message. Cancel and OK map as in
        /// ShowGroupIdInputDialog.
        /// </summary>
        public InputDialogResult ShowTwoFactorInputDialog(bool lastCodeWasInvalid = false)
        {
            var titleKey = LocalizationHelper.GetMessageByKey("Social.EnterTwoFactorVerificationCode");
            var failMessageKey = LocalizationHelper.GetMessageByKey("Social.InvalidTwoFactorVerificationCode");
            var message = lastCodeWasInvalid ? failMessageKey : titleKey;
            var result = ShowInputDialog(message);
            var resModel = result == null
                ? InputDialogResult.GenerateCancelled()
                : InputDialogResult.GenerateOk(result);
            return resModel;
        }

        /// <summary>
        /// Uses the same cancel and OK mapping, with the Social.Comment title.
        /// </summary>
        public InputDialogResult ShowCommentInputDialog()
        {
            var titleKey = LocalizationHelper.GetTitleByKey("Social.Comment");
            var result = ShowInputDialog(titleKey);
            var resModel = result == null ?
                InputDialogResult.GenerateCancelled() :
                InputDialogResult.GenerateOk(result);
            return resModel;
        }

        /// <summary>
        /// Non-blocking. Each exception's ToString, which includes the type, message and stack
        /// trace, goes on its own line, and an empty list gives an empty message. The log is handed
        /// to the dialog view model.
        /// </summary>
        public void ShowExceptionDialog(List<Exception> exceptions)
        {
            var message = string.Join(Environment.NewLine, exceptions.Select(e => e.ToString()));
            var controlViewModel = new ExceptionDialogViewModel(_log) { Message = message };
            ModalBaseViewModel.Show<ExceptionDialogControl>(controlViewModel);
        }

        /// <summary>
        /// Returns null on cancel, and otherwise the user name and password exactly as typed, with
        /// no validation here.
        /// </summary>
        public GameServerLoginCredentials ShowLoginDialog(string title)
        {
            var viewModel = new LoginDialogViewModel
            {
                Title = title
            };

            var result = ModalBaseViewModel.ShowDialog<GameServerLoginCredentials, LoginDialogControl>(viewModel,
                    () => viewModel.DialogResult
                        ? new GameServerLoginCredentials
                        {
                            UserName = viewModel.UserName,
                            Password = viewModel.Password
                        }
                        : null);
            return result;
        }

        /// <summary>
        /// Social sign-in overload: it reuses the titled dialog and turns its null into a cancelled
        /// LoginCredentials.
        /// </summary>
        public LoginCredentials ShowLoginDialog()
        {
            var title = LocalizationHelper.GetTitleByKey("Social.SignInTitle");
            var result = ShowLoginDialog(title);
            var resModel = result == null ?
                LoginCredentials.GenerateCancelled() :
                LoginCredentials.GenerateOk(result.UserName, result.Password);
            return resModel;
        }

        public void ShowUploadingIndicator()
        {
            var title = LocalizationHelper.GetTitleByKey("Uploading");
            ShowLoadingIndicator(title);
        }

        public void ShowLoadingIndicator()
        {
            var title = LocalizationHelper.GetTitleByKey("Loading");
            ShowLoadingIndicator(title);
        }

        /// <summary>
        /// A zero timeout means the indicator stays until HideLoadingIndicator is called.
        /// </summary>
        public void ShowLoadingIndicator(string title)
        {
            ShowLoadingIndicator(TimeSpan.Zero, title);
        }

        public void ShowLoadingIndicator(TimeSpan timeout)
        {
            var title = LocalizationHelper.GetTitleByKey("Loading");
            ShowLoadingIndicator(timeout, title);
        }

        /// <summary>
        /// A positive timeout starts a thread-pool task that sleeps, then calls
        /// HideLoadingIndicator. That call removes every loading indicator shown by then, including
        /// ones opened after this call. A zero or negative timeout skips the task.
        /// </summary>
        public void ShowLoadingIndicator(TimeSpan timeout, string title)
        {
            var controlViewModel = new LoadingIndicatorDialogViewModel { Title = title, AnimationEnabled = true };
            ModalBaseViewModel.Show<LoadingIndicatorDialogControl>(controlViewModel);
            if (timeout > TimeSpan.Zero)
            {
                Task.Run(() =>
                {
                    Thread.Sleep(timeout);
                    HideLoadingIndicator();
                });
            }
        }

        public void HideLoadingIndicator()
        {
            ModalBaseViewModel.HideControlsOfType<LoadingIndicatorDialogControl>();
        }

        #endregion

        #region IProgressNotifier

        public event Action ProgressBarCancelled;

        /// <summary>
        /// Detaches the previous bar's close handler first, so closing a replaced bar cannot raise
        /// ProgressBarCancelled. The new bar copies ProgressBarText only once, so set the text
        /// before calling this.
        /// </summary>
        public void ShowProgressBar(bool cancellable)
        {
            if (_currentProgressBar != null)
            {
                _currentProgressBar.OnClose -= ProgressBarOnClose;
            }

            _currentProgressBar = new CircularProgressBarDialogViewModel { Cancellable = cancellable };
            _currentProgressBar.OnClose += ProgressBarOnClose;
            _currentProgressBar.ProgressBarText = ProgressBarText;

            ModalBaseViewModel.Show<CircularProgressBarDialogControl>(_currentProgressBar);
        }

        /// <summary>
        /// Only updates the stored text: a bar already on screen keeps the text it copied in
        /// ShowProgressBar, and the new value reaches the next bar shown.
        /// </summary>
        public void SetProgressBarText(string value)
        {
            ProgressBarText = value;
        }

        /// <summary>
        /// Any close reported by the view model counts as a user cancel; the parameter is ignored.
        /// </summary>
        private void ProgressBarOnClose(bool commandParameter)
        {
            HideProgressBar(isCancelled: true);
        }

        /// <summary>
        /// Ignores calls when no bar has been shown, and never moves the value backwards. For
        /// example, at 40 a call with 30 is dropped, while a call with 100 sets 100, hides the bar
        /// without raising ProgressBarCancelled and clears ProgressBarText.
        /// </summary>
        public void SetProgressBarValue(int value)
        {
            if (_currentProgressBar == null)
            {
                return;
            }
            if (value > ProgressBarValue)
            {
                _currentProgressBar.ProgressBarValue = value;
            }
            // Reached whether or not the value was raised, so any value of 100 or more closes the
            // bar.
            if (value >= 100)
            {
                HideProgressBar(isCancelled: false);
                ProgressBarText = null;
            }
        }

        /// <summary>
        /// Adds without the forward-only check, so a negative value lowers the bar. At 100 or more
        /// the bar hides, but unlike SetProgressBarValue this leaves ProgressBarText as is. For
        /// example, 90 plus 15 gives 105 and closes the bar.
        /// </summary>
        public void AddProgressBarValue(int value)
        {
            if (_currentProgressBar == null)
            {
                return;
            }
            _currentProgressBar.ProgressBarValue += value;
            if (_currentProgressBar.ProgressBarValue >= 100)
            {
                HideProgressBar(isCancelled: false);
            }
        }

        /// <summary>
        /// Removes the control but keeps _currentProgressBar, so later value calls still update
        /// that hidden view model until ShowProgressBar replaces it. Only isCancelled true raises
        /// ProgressBarCancelled.
        /// </summary>
        public void HideProgressBar(bool isCancelled)
        {
            ModalBaseViewModel.HideControlsOfType<CircularProgressBarDialogControl>();
            if (isCancelled)
            {
                ProgressBarCancelled?.Invoke();
            }
        }

        /// <summary>
        /// Returns 0 when no bar has been shown yet.
        /// </summary>
        public int ProgressBarValue
        {
            get
            {
                return _currentProgressBar?.ProgressBarValue ?? 0;
            }
        }

        public string ProgressBarText { get; set; }

        #endregion IProgressNotifier

        #region ISocialAuthorizationAssistant

        public WebBrowser WebBrowser { get; }

        /// <summary>
        /// Each call builds a new view model around the same WebBrowser and keeps it in
        /// _currentWebBrowserDialogViewModel; cancelledCallback is handed to that view model.
        /// </summary>
        public void ShowAuthorizationView(Action cancelledCallback)
        {
            _currentWebBrowserDialogViewModel = new WebBrowserDialogViewModel()
            {
                Browser = WebBrowser,
                WebBrowserDialogCanceledCallback = cancelledCallback
            };

            ModalBaseViewModel.Show<WebBrowserDialogControl>(_currentWebBrowserDialogViewModel);
        }

        /// <summary>
        /// Removes the browser dialog; the WebBrowser itself stays in place for the next
        /// authorization view.
        /// </summary>
        public void HideAuthorizationView()
        {
            ModalBaseViewModel.HideControlsOfType<WebBrowserDialogControl>();
        }

        #endregion ISocialAuthorizationAssistant

        /// <summary>
        /// Non-blocking; maxAttempts is passed to BatchProcessingViewModel unchanged.
        /// </summary>
        public void ShowBatchProcessingDialog(ObjectProcessingTaskList tasks, int maxAttempts = 5)
        {
            var viewModel = new BatchProcessingViewModel(tasks, maxAttempts);
            ModalBaseViewModel.Show<BatchProcessingControl>(viewModel);
        }

        public void HideBatchView()
        {
            ModalBaseViewModel.HideControlsOfType<BatchProcessingControl>();
        }

        /// <summary>
        /// Reloads all players from the service synchronously and gives them to the edit view model
        /// before showing it. A confirm with a successful EditPlayerResult returns the edit view
        /// model. A confirm with a failure shows the message and reopens with a new view model
        /// built from the original playerViewModel. Cancel returns null.
        /// </summary>
        public PlayerClippedViewModel ShowPlayerEditClippedDialog(IObreFenService service, PlayerClippedViewModel playerViewModel)
        {
            _cachedPlayers = service.GetPlayersSync();
            var editViewModel = new PlayerClippedViewModel(service, playerViewModel);
            editViewModel.UpdatePlayersCache(_cachedPlayers);
            var result = ModalBaseViewModel.ShowDialog<PlayerClippedViewModel, PlayerEditClippedControl>(editViewModel, () => editViewModel);

            if (result.DialogResult)
            {
                if (editViewModel.EditPlayerResult.Ok)
                {
                    return editViewModel;
                }
                else if (!editViewModel.EditPlayerResult.Ok)
                {
                    var titleKey = LocalizationHelper.GetTitleByKey("Tournaments.EditPlayer");
                    var message = editViewModel.EditPlayerResult.Message;
                    ShowOkMessageSync(titleKey, message);
                    return ShowPlayerEditClippedDialog(service, playerViewModel);
                }
            }

            return null;
        }

        public void HideEditPlayerDialog()
        {
            ModalBaseViewModel.HideControlsOfType<PlayerEditClippedControl>();
        }

        /// <summary>
        /// Edits a new PlayerViewModel built from the source, with the title and OK caption chosen
        /// by isAddPlayerAction. A failed confirm shows the error under the same title and reopens
        /// with a view model built from the failed copy rather than the original source. Cancel
        /// returns null.
        /// </summary>
        public PlayerViewModel ShowPlayerEditFullDialog(IObreFenService service, PlayerViewModel playerViewModelSource, bool isAddPlayerAction)
        {
            var title = isAddPlayerAction ? LocalizationHelper.GetTitleByKey("Tournaments.AddPlayer") : LocalizationHelper.GetTitleByKey("Tournaments.EditPlayer");
            var buttonCaption = isAddPlayerAction ? LocalizationHelper.GetTitleByKey("Tournaments.Add") : LocalizationHelper.GetTitleByKey("Tournaments.Edit");
            var playerViewModel = new PlayerViewModel(service, playerViewModelSource)
            {
                EditPlayerDialogTitle = title,
                EditPlayerDialogOkButtonCaption = buttonCaption
            };
            var result = ModalBaseViewModel.ShowDialog<PlayerViewModel, PlayerEditControl>(playerViewModel, () => playerViewModel);

            if (result.DialogResult)
            {
                if (playerViewModel.EditPlayerResult.Ok)
                {
                    return playerViewModel;
                }

                var message = playerViewModel.EditPlayerResult.Message;
                ShowOkMessageSync(title, message);
                return ShowPlayerEditFullDialog(service, playerViewModel, isAddPlayerAction);
            }

            return null;
        }

        /// <summary>
        /// Unlike the other player editors, this one edits the passed view model in place. It
        /// checks EditPlayerResult.Ok before the dialog result, so a view model already holding a
        /// successful result is returned whatever the dialog result. A confirmed failure shows the
        /// message and reopens on the same object.
        /// </summary>
        public PlayerViewModel ShowPlayerEditTournamentDialog(PlayerViewModel playerViewModel, bool isAddPlayerAction)
        {
            var title = isAddPlayerAction ? LocalizationHelper.GetTitleByKey("Tournaments.AddPlayer") : LocalizationHelper.GetTitleByKey("Tournaments.EditPlayer");
            var buttonCaption = isAddPlayerAction ? LocalizationHelper.GetTitleByKey("Tournaments.Add") : LocalizationHelper.GetTitleByKey("Tournaments.Edit");

            playerViewModel.EditPlayerDialogTitle = title;
            playerViewModel.EditPlayerDialogOkButtonCaption = buttonCaption;
            var result = ModalBaseViewModel.ShowDialog<PlayerViewModel, PlayerEditTournamentControl>(playerViewModel, () => playerViewModel);

            if (playerViewModel.EditPlayerResult.Ok)
            {
                return playerViewModel;
            }

            if (result.DialogResult && !playerViewModel.EditPlayerResult.Ok)
            {
                var message = playerViewModel.EditPlayerResult.Message;
                ShowOkMessageSync(title, message);
                return ShowPlayerEditTournamentDialog(playerViewModel, isAddPlayerAction);
            }

            return null;
        }

        /// <summary>
        /// Returns null on cancel, and otherwise the player selected in the search view model.
        /// </summary>
        public IPlayerDataContract ShowFindPlayerTournamentDialog(IObreFenService service)
        {
            var viewModel = new SearchPlayerViewModel(service);
            var result = ModalBaseViewModel.ShowDialog<IPlayerDataContract, SearchPlayerControl>(viewModel,
                () => viewModel.DialogResult ? viewModel.SelectedPlayer : null);
            return result;
        }

        /// <summary>
        /// Returns the caller's own view model on confirm and null on cancel.
        /// </summary>
        public FieldDeviceViewModel ShowAddFieldDeviceDialog(FieldDeviceViewModel viewModel)
        {
            var result = ModalBaseViewModel.ShowDialog<FieldDeviceViewModel, FieldDeviceControl>(viewModel,
                () => viewModel.DialogResult ? viewModel : null);
            return result;
        }

        public PlayerRoleSelectViewModel ShowPlayerRoleSelectDialog(PlayerRoleSelectViewModel viewModel)
        {
            var result = ModalBaseViewModel.ShowDialog<PlayerRoleSelectViewModel, PlayerRoleSelectControl>(viewModel,
                () => viewModel.DialogResult ? viewModel : null);
            return result;
        }

        public ITournamentDataContract ShowAddTournamentDialog()
        {
            var title = LocalizationHelper.GetTitleByKey("Tournaments.AddNewTournament");
            var nameTitle = LocalizationHelper.GetTitleByKey("Tournaments.TournamentName");
            var buttonCaption = LocalizationHelper.GetTitleByKey("Tournaments.Add");
            // Passing null makes ShowTournamentDialog start a new entry with Id -1 and no name.
            var result = ShowTournamentDialog(null, title, nameTitle, buttonCaption);

            return result;
        }

        public ITournamentDataContract ShowEditTournamentDialog(ITournamentDataContract contract)
        {
            var title = LocalizationHelper.GetTitleByKey("Tournaments.EditTournament");
            var nameTitle = LocalizationHelper.GetTitleByKey("Tournaments.TournamentName");
            var buttonCaption = LocalizationHelper.GetTitleByKey("Tournaments.Edit");
            var result = ShowTournamentDialog(contract, title, nameTitle, buttonCaption);

            return result;
        }

        /// <summary>
        /// Id -1 marks a new tournament when no contract is given. On confirm the edit view model
        /// itself is returned as the ITournamentDataContract; on cancel the result is null.
        /// </summary>
        public ITournamentDataContract ShowTournamentDialog(ITournamentDataContract contract, string mainTitle, string nameTitle,
            string addButtonCaption)
        {
            var viewModel = new EditTournamentDialogViewModel
            {
                Id = contract != null ? contract.Id : -1,
                Name = contract != null ? contract.TournamentName : null,
                MainTitle = mainTitle,
                NameTitle = nameTitle,
                AddButtonCaption = addButtonCaption
            };
            var result = ModalBaseViewModel.ShowDialog<ITournamentDataContract, EditTournamentDialogControl>(viewModel,
                () => viewModel.DialogResult ? viewModel : null);
            return result;
        }

        public TournamentCategoryPair ShowSelectTournamentAndCategoryDialog(IObreFenService service)
        {
            var viewModel = new SelectTournamentDialogViewModel(service);
            var result = ModalBaseViewModel.ShowDialog<TournamentCategoryPair, SelectTournamentDialogControl>(viewModel,
                () => viewModel.DialogResult ? viewModel.TournamentCategoryPair : null);
            return result;
        }

        public ITeamDataContract ShowAddTeamDialog()
        {
            var title = LocalizationHelper.GetTitleByKey("Tournaments.AddNewTeam");
            var nameTitle = LocalizationHelper.GetTitleByKey("Tournaments.TeamName");
            var buttonCaption = LocalizationHelper.GetTitleByKey("Tournaments.Add");
            var result = ShowTeamDialog(null, title, nameTitle, buttonCaption);

            return result;
        }

        public ITeamDataContract ShowEditTeamDialog(ITeamDataContract contract)
        {
            var title = LocalizationHelper.GetTitleByKey("Tournaments.EditTeam");
            var nameTitle = LocalizationHelper.GetTitleByKey("Tournaments.TeamName");
            var buttonCaption = LocalizationHelper.GetTitleByKey("Tournaments.Edit");
            var result = ShowTeamDialog(contract, title, nameTitle, buttonCaption);

            return result;
        }

        /// <summary>
        /// Reuses EditTournamentDialogViewModel, which is returned here as an ITeamDataContract;
        /// TeamName fills Name, and -1 marks a new team.
        /// </summary>
        public ITeamDataContract ShowTeamDialog(ITeamDataContract contract, string mainTitle, string nameTitle,
            string addButtonCaption)
        {
            var viewModel = new EditTournamentDialogViewModel
            {
                Id = contract != null ? contract.Id : -1,
                Name = contract != null ? contract.TeamName : null,
                MainTitle = mainTitle,
                NameTitle = nameTitle,
                AddButtonCaption = addButtonCaption
            };
            var result = ModalBaseViewModel.ShowDialog<ITeamDataContract, EditTournamentDialogControl>(viewModel,
                () => viewModel.DialogResult ? viewModel : null);
            return result;
        }

        /// <summary>
        /// Builds the view model from the finished session's start date, player count, duration and
        /// game count.
        /// </summary>
        public IFiscalStatisticDataContract ShowFiscalDataSessionFinish(DateTime sessionStartDate, int playersCount, TimeSpan duration, int gamesCount)
        {
            var title = LocalizationHelper.GetTitleByKey("Fiscal.FinishGameSession");
            var viewModel = new AddFiscalStatisticViewModel(title, sessionStartDate, playersCount, duration, gamesCount);
            var result = ShowFiscalDataEditDialog(viewModel);
            return result;
        }

        /// <summary>
        /// Builds the view model from a stored record so it can be edited.
        /// </summary>
        public IFiscalStatisticDataContract ShowFiscalDataSessionHistory(IFiscalStatisticDataContract contract)
        {
            var title = LocalizationHelper.GetTitleByKey("Fiscal.EditFiscalData");
            var viewModel = new AddFiscalStatisticViewModel(contract, title);
            var result = ShowFiscalDataEditDialog(viewModel);
            return result;
        }

        /// <summary>
        /// The ShowDialog result is not read; EditFiscalResult alone decides. On failure the error
        /// is shown and the dialog reopens through ShowFiscalDataSessionHistory, which receives
        /// this view model as the contract and so reopens under the edit title.
        /// </summary>
        public IFiscalStatisticDataContract ShowFiscalDataEditDialog(AddFiscalStatisticViewModel viewModel)
        {
            var result = ModalBaseViewModel.ShowDialog<AddFiscalStatisticViewModel, AddFiscalStatisticControl>(viewModel,
                delegate { return viewModel; });

            if (viewModel.EditFiscalResult.Ok)
            {
                return viewModel;
            }

            var message = viewModel.EditFiscalResult.Message;
            ShowOkMessageSync(LocalizationHelper.ErrorTitle, message);
            return ShowFiscalDataSessionHistory(viewModel);
        }

        public ICategoryDataContract ShowAddCategoryDialog()
        {
            var title = LocalizationHelper.GetTitleByKey("Tournaments.AddNewCategory");
            var nameTitle = LocalizationHelper.GetTitleByKey("Tournaments.CategoryName");
            var buttonCaption = LocalizationHelper.GetTitleByKey("Tournaments.Add");
            var result = ShowCategoryDialog(null, title, nameTitle, buttonCaption);

            return result;
        }

        public ICategoryDataContract ShowEditCategoryDialog(ICategoryDataContract contract)
        {
            var title = LocalizationHelper.GetTitleByKey("Tournaments.EditCategory");
            var nameTitle = LocalizationHelper.GetTitleByKey("Tournaments.CategoryName");
            var buttonCaption = LocalizationHelper.GetTitleByKey("Tournaments.Edit");
            var result = ShowCategoryDialog(contract, title, nameTitle, buttonCaption);

            return result;
        }

        /// <summary>
        /// Category variant of the shared name dialog: CategoryName fills Name, and -1 marks a new
        /// category.
        /// </summary>
        public ICategoryDataContract ShowCategoryDialog(ICategoryDataContract contract, string mainTitle, string nameTitle,
            string addButtonCaption)
        {
            var viewModel = new EditTournamentDialogViewModel
            {
                Id = contract != null ? contract.Id : -1,
                Name = contract != null ? contract.CategoryName : null,
                MainTitle = mainTitle,
                NameTitle = nameTitle,
                AddButtonCaption = addButtonCaption
            };
            var result = ModalBaseViewModel.ShowDialog<ICategoryDataContract, EditTournamentDialogControl>(viewModel,
                () => viewModel.DialogResult ? viewModel : null);
            return result;
        }

        /// <summary>
        /// The factory marks the device's state messages as viewed however the dialog closes, and
        /// always reports success.
        /// </summary>
        public IResult ShowDeviceStateMessagesDialog(DeviceViewModel viewModel)
        {
            var result = ModalBaseViewModel.ShowDialog<IResult, DeviceStateMessagesView>(viewModel, () =>
            {
                viewModel.SetDeviceStateMessagesViewed();
                return Result.GenerateSuccess();
            });
            return result;
        }


        /// <summary>
        /// A successful confirm returns a new list copied from EmailsList, so later changes to the
        /// view model do not alter it. A failed confirm shows the error and reopens on the same
        /// view model. Cancel gives null.
        /// </summary>
        public List<string> ShowEditEmailsListDialog(EditEmailsListViewModel viewModel)
        {
            var result = ModalBaseViewModel.ShowDialog<EditEmailsListViewModel, EditEmailsListControl>(viewModel, () => viewModel);
            if (result.DialogResult)
            {
                if (viewModel.EditEmailsListResult.Ok)
                {
                    return viewModel.EmailsList.ToList();
                }
                if (!viewModel.EditEmailsListResult.Ok)
                {
                    var message = viewModel.EditEmailsListResult.Message;
                    ShowOkMessageSync(LocalizationHelper.ErrorTitle, message);
                    return ShowEditEmailsListDialog(viewModel);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null on cancel, and otherwise the same view model the caller passed.
        /// </summary>
        public EditSessionGameDataViewModel ShowEditSessionGameDataDialog(EditSessionGameDataViewModel viewModel) {
            var result = ModalBaseViewModel.ShowDialog<EditSessionGameDataViewModel, EditSessionGameDataDialog>(viewModel, () => viewModel);
            return result.DialogResult ? viewModel : null;

        }
    }
}
