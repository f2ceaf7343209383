/*
 * Drives one overlay that hosts several panels: loading indicator, OK and yes/no message boxes,
 * login and text input dialogs, exception list, progress bar, batch view, edit-player and
 * add-device forms, and an authorization browser. Each Show method sets its panel's Visibility,
 * raises ModalVisibility and applies the blur; the matching Hide resets them. ModalVisibility
 * cannot go Hidden while another tracked panel is still Visible, so closing one panel over another
 * keeps the overlay. The Sync and yes/no methods block their calling thread on a ManualResetEvent
 * that the bound commands set.
 */
using ObreFen.Common;
using ObreFen.Service;

using Social.Core;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace ObreFen.WPF
{
    /// <summary>
    /// The social receiver methods in the last region wrap the blocking dialogs and turn their
    /// null-or-value results into the result types those interfaces return.
    /// </summary>
    public class ModalViewModel : BaseViewModel, IProgressNotifyModel, IVisualNotificator, ILoginReceiver, ISocialLoginReceiver, ISocialGroupIdReceiver, ISocialProgressNotifier, ISocialVisualNotifier, ISocialTwoFactorCodeReceiver, ISocialCommentReceiver, ISocialAuthorizationAssistant
    {
        /// <summary>
        /// Blur applied while a panel is open; closing paths clear it to 0, except HideOkMessageBox
        /// and HideLoadingIndicator(false), which can keep it.
        /// </summary>
        public const double DefaultBlurRadius = 50;

        private readonly IObreFenService _service;

        #region Fields

        /// <summary>
        /// Only used by HideExceptionBox to clear collected exceptions; null after the
        /// parameterless constructor, which the null-conditional call there tolerates.
        /// </summary>
        public FileLog _log;

        private double _blurEffectRadius;

        private bool _loadingIndicatorAnimationEnabled;
        private string _loadingIndicatorTitle;

        private string _okMessageBoxTitle;
        private string _okMessageBoxMessage;

        private string _loginDialogUserName;
        private string _loginDialogTitle;

        #region Runtime

        /// <summary>
        /// Replaced by a new unsignalled event on each ShowLoginDialogSync call and set by the
        /// login OK/Cancel commands; it is null until the first show.
        /// </summary>
        private ManualResetEvent _loginDialogResetEvent;
        private DialogResult _loginDialogResult;
        /// <summary>
        /// Command parameter from the login OK/Cancel buttons; ShowLoginDialogSync reads the
        /// password from it only when it is a PasswordBox, otherwise it treats the dialog as
        /// cancelled.
        /// </summary>
        private object _loginDialogArgs;

        #endregion

        /// <summary>
        /// Null while the batch panel is closed; HideBatchView clears it.
        /// </summary>
        private BatchProcessingViewModel _deviceBatchViewModel;

        private YesNoDialogModel _yesNoDialogModel;

        #region Runtime

        /// <summary>
        /// Per-call event for ShowYesNoMessage; the Yes/No commands store the result and then set
        /// it.
        /// </summary>
        private ManualResetEvent _yesNoDialogResetEvent;
        private YesNoDialogResult _yesNoDialogResult;

        #endregion

        private string _exceptionBoxMessage;

        private int _progressBarValue;

        /// <summary>
        /// Set on each ShowProgressBar call to whether this run offers cancelling.
        /// </summary>
        private bool _cancellable;

        private PlayerViewModel _editPlayerViewModel;
        private EditPlayerEventHandler _editPlayerEventHandler;

        private FieldDeviceViewModel _fieldDevice;

        private string _inputDialogTitle;
        private string _inputDialogText;

        #region Runtime

        /// <summary>
        /// Per-call event for ShowInputDialogSync, set by the input OK/Cancel commands after
        /// storing the result.
        /// </summary>
        private ManualResetEvent _inputDialogResetEvent;
        private DialogResult _inputDialogResult;

        #endregion

        #endregion

        #region Commands

        public RelayCommand MessageBoxOkCommand { get; set; }
        public RelayCommand MessageBoxCopyCommand { get; set; }

        public RelayCommand MessageBoxYesCommand { get; set; }
        public RelayCommand MessageBoxNoCommand { get; set; }

        public RelayCommand ExceptionBoxCloseCommand { get; set; }

        public RelayCommand ProgressBarCancelCommand { get; set; }

        public RelayCommand BatchProcessingRunCommand { get; set; }
        public RelayCommand BatchProcessingStopCommand { get; set; }
        public RelayCommand BatchProcessingCloseCommand { get; set; }

        public RelayCommand LoginCommand { get; set; }

        public RelayCommand LoginDialogOkCommand { get; set; }
        public RelayCommand LoginDialogCancelCommand { get; set; }

        public RelayCommand InputDialogOkCommand { get; set; }
        public RelayCommand InputDialogCancelCommand { get; set; }

        public RelayCommand WebBrowserDialogCancelCommand{ get; set; }
        #endregion

        #region Events

        /// <summary>
        /// Raised after the progress panel has been hidden by the cancel command, so subscribers
        /// see it already reset.
        /// </summary>
        public event Action ProgressBarCancelled;

        #endregion

        /// <summary>
        /// Reflects the computed overlay state, which may stay Visible after a Hide call when
        /// another panel is open.
        /// </summary>
        public bool IsModalOpened => ModalVisibility == Visibility.Visible;

        #region Visibility

        private Visibility _modalVisibility = Visibility.Hidden;
        private Visibility _loadingIndicatorVisibility = Visibility.Hidden;
               
        /// <summary>
        /// Swapped for a fresh event on every hide, so each timeout task waits on the event that
        /// belonged to its own show.
        /// </summary>
        private ManualResetEvent _loadingIndicatorResetEvent = new ManualResetEvent(false);
        private Visibility _okMessageBoxVisibility = Visibility.Hidden;
        private Visibility _okMessageBoxCopyButtonVisibility = Visibility.Hidden;
        private Visibility _loginDialogVisibility = Visibility.Hidden;
        private Visibility _webBrowserDialogVisibility = Visibility.Hidden;
        private Visibility _deviceBatchViewVisibility = Visibility.Hidden;

        private Visibility _yesNoMessageBoxVisibility = Visibility.Hidden;
        private Visibility _exceptionBoxVisibility = Visibility.Hidden;
        private Visibility _progressBarVisibility = Visibility.Hidden;
        private Visibility _editPlayerControlVisibility = Visibility.Hidden;
        private Visibility _addFieldDeviceControlVisibility = Visibility.Hidden;
        private Visibility _inputDialogVisibility = Visibility.Hidden;

        #endregion

        /// <summary>
        /// Leaves every command, the service and the log null, so no command is available to bind
        /// in this form.
        /// </summary>
        public ModalViewModel()
        {
        }
        /// <summary>
        /// Wires each command to the private handler of its panel; the login commands forward the
        /// command parameter so the password can be read from the PasswordBox.
        /// </summary>
        public ModalViewModel(IObreFenService service, FileLog log)
        {
            MessageBoxOkCommand = new RelayCommand(o => { HideOkMessageBox(); });
            MessageBoxCopyCommand = new RelayCommand(o => { MessageBoxCopyText(); });
            MessageBoxYesCommand = new RelayCommand(o => { SetResultForYesNoMessageBox(YesNoDialogResult.Yes); });
            MessageBoxNoCommand = new RelayCommand(o => { SetResultForYesNoMessageBox(YesNoDialogResult.No); });
            ExceptionBoxCloseCommand = new RelayCommand(o => { HideExceptionBox(); });
            ProgressBarCancelCommand = new RelayCommand(o => { CancelProgressBar(); } );
            BatchProcessingRunCommand = new RelayCommand(o => { BatchProcessingRun(); });
            BatchProcessingStopCommand = new RelayCommand(o => { BatchProcessingStop(); });
            BatchProcessingCloseCommand = new RelayCommand(o => { HideBatchView(); } );
            LoginDialogOkCommand = new RelayCommand(o => { SetResultForLoginDialog(o, DialogResult.OK); });
            LoginDialogCancelCommand = new RelayCommand(o => { SetResultForLoginDialog(o, DialogResult.Cancel); });
            InputDialogOkCommand = new RelayCommand(o => { SetResultForInputDialog(DialogResult.OK); });
            InputDialogCancelCommand = new RelayCommand(o => { SetResultForInputDialog(DialogResult.Cancel); });
            WebBrowserDialogCancelCommand = new RelayCommand(o => { WebBrowserDialogCancel(); });

            _service = service;
            _log = log;
        }

        public double BlurEffectRadius
        {
            get => _blurEffectRadius;
            set => SetField(ref _blurEffectRadius, value);
        }

        /// <summary>
        /// Lists every panel that keeps the overlay up; the web browser dialog is not among them,
        /// so it neither holds nor is held by ModalVisibility.
        /// </summary>
        private bool _isAnyDialogOpened => ExceptionBoxVisibility == Visibility.Visible || LoginDialogVisibility == Visibility.Visible || InputDialogVisibility == Visibility.Visible || AddFieldDeviceControlVisibility == Visibility.Visible || _editPlayerControlVisibility == Visibility.Visible || OkMessageBoxVisibility == Visibility.Visible || YesNoMessageBoxVisibility == Visibility.Visible || ProgressBarVisibility == Visibility.Visible || LoadingIndicatorVisibility == Visibility.Visible || DeviceBatchViewVisibility == Visibility.Visible;

        public Visibility ModalVisibility
        {
            get => _modalVisibility;
            set
            {
                // Example: with the loading indicator Visible, HideOkMessageBox asks for Hidden
                // but this computes Visible, so the overlay stays under the spinner; once the
                // spinner is hidden too, Hidden goes through.
                var computedValue = _isAnyDialogOpened ? Visibility.Visible : value;

                SetField(ref _modalVisibility, computedValue);
            }
        }

        #region LoadingIndicator

        public Visibility LoadingIndicatorVisibility
        {
            get => _loadingIndicatorVisibility;
            set => SetField(ref _loadingIndicatorVisibility, value);
        }

        public bool LoadingIndicatorAnimationEnabled
        {
            get => _loadingIndicatorAnimationEnabled;
            set => SetField(ref _loadingIndicatorAnimationEnabled, value);
        }

        public string LoadingIndicatorTitle
        {
            get => _loadingIndicatorTitle;
            set => SetField(ref _loadingIndicatorTitle, value);
        }

        /// <summary>
        /// TimeSpan.Zero means no automatic hide; the indicator stays until HideLoadingIndicator is
        /// called.
        /// </summary>
        public void ShowLoadingIndicator(string title) => ShowLoadingIndicator(TimeSpan.Zero, title);

        public void ShowLoadingIndicator()
        {
            var title = LocalizationHelper.GetTitleByKey("Loading");
            ShowLoadingIndicator(title);
        }

        public void ShowLoadingIndicator(TimeSpan timeout)
        {
            var title = LocalizationHelper.GetTitleByKey("Loading");
            ShowLoadingIndicator(timeout, title);
        }

        public void ShowLoadingIndicator(TimeSpan timeout, string title)
        {
            // A second call while the spinner runs is ignored entirely: the title does not change
            // and no new timeout is started.
            if (LoadingIndicatorAnimationEnabled)
            {
                return;
            }

            LoadingIndicatorTitle = title;
            LoadingIndicatorAnimationEnabled = true;
            LoadingIndicatorVisibility = Visibility.Visible;
            ModalVisibility = Visibility.Visible;
            BlurEffectRadius = DefaultBlurRadius;

            // Example: with a 5 s timeout and HideLoadingIndicator called at 2 s, the captured
            // event is set, WaitOne returns true and the task does nothing; with no hide, WaitOne
            // returns false after 5 s and the task hides the indicator from a worker thread.
            if (timeout > TimeSpan.Zero)
            {
                // Captured in a local so the task keeps waiting on this show's event even after a
                // hide replaces the field.
                var resetEvent = _loadingIndicatorResetEvent;
                Task.Factory.StartNew(() =>
                {
                    if (!resetEvent.WaitOne(timeout))
                    {
                        HideLoadingIndicator();
                    }
                });
            }
        }

        public void HideLoadingIndicator() => HideLoadingIndicator(true);

        public void HideLoadingIndicator(bool hideModalOverlay)
        {
            // The old event is set only after a new one is installed, so a following
            // ShowLoadingIndicator gets an unsignalled event while the pending timeout task is
            // released.
            var resetEvent = _loadingIndicatorResetEvent;
            _loadingIndicatorResetEvent = new ManualResetEvent(false);
            resetEvent.Set();

            LoadingIndicatorAnimationEnabled = false;
            LoadingIndicatorVisibility = Visibility.Hidden;

            // Passing false keeps the overlay and blur for a panel that is about to replace the
            // indicator.
            if (hideModalOverlay)
            {
                ModalVisibility = Visibility.Hidden;
                BlurEffectRadius = 0;
            }
        }

        #endregion

        #region OkMessageBox

        public Visibility OkMessageBoxVisibility
        {
            get => _okMessageBoxVisibility;
            set => SetField(ref _okMessageBoxVisibility, value);
        }

        public string OkMessageBoxTitle
        {
            get => _okMessageBoxTitle;
            set => SetField(ref _okMessageBoxTitle, value);
        }

        public string OkMessageBoxMessage
        {
            get => _okMessageBoxMessage;
            set => SetField(ref _okMessageBoxMessage, value);
        }

        public Visibility OkMessageBoxCopyButtonVisibility
        {
            get => _okMessageBoxCopyButtonVisibility;
            set => SetField(ref _okMessageBoxCopyButtonVisibility, value);
        }

        public void ShowOkMessage(string title, string message) => ShowOkMessage(title, message, false);

        /// <summary>
        /// copyable only controls the Copy button; the message shows either way. The box does not
        /// block; it closes through MessageBoxOkCommand.
        /// </summary>
        public void ShowOkMessage(string title, string message, bool copyable)
        {
            OkMessageBoxTitle = title;
            OkMessageBoxMessage = message;
            OkMessageBoxCopyButtonVisibility = copyable ? Visibility.Visible : Visibility.Hidden;
            OkMessageBoxVisibility = Visibility.Visible;
            ModalVisibility = Visibility.Visible;
            BlurEffectRadius = DefaultBlurRadius;
        }

        private void HideOkMessageBox()
        {
            OkMessageBoxVisibility = Visibility.Hidden;
            ModalVisibility = Visibility.Hidden;
            // Keeps the blur when another panel, such as an edit form whose validation raised this
            // message, is still open under the box.
            BlurEffectRadius = _isAnyDialogOpened ? DefaultBlurRadius : 0;
        }

        private void MessageBoxCopyText()
        {
            // Copies the full message text to the system clipboard; only reachable through the
            // Copy button shown for copyable messages.
            System.Windows.Clipboard.SetText(OkMessageBoxMessage);
        }

        #endregion

        #region LoginDialog

        public Visibility LoginDialogVisibility
        {
            get => _loginDialogVisibility;
            set => SetField(ref _loginDialogVisibility, value);
        }

        public string LoginDialogUserName
        {
            get => _loginDialogUserName;
            set => SetField(ref _loginDialogUserName, value);
        }

        public string LoginDialogTitle
        {
            get => _loginDialogTitle;
            set => SetField(ref _loginDialogTitle, value);
        }

        /// <summary>
        /// Blocks the calling thread until the OK or Cancel command fires, so it must run off the
        /// thread that executes those commands or it never returns. Returns null on cancel or when
        /// the OK parameter is not a PasswordBox; on success the dialog stays visible and the
        /// caller hides it.
        /// </summary>
        public GameServerLoginCredentials ShowLoginDialogSync(string title)
        {
            LoginDialogTitle = title;
            _loginDialogResetEvent = new ManualResetEvent(false);
            LoginDialogVisibility = Visibility.Visible;
            ModalVisibility = Visibility.Visible;
            BlurEffectRadius = DefaultBlurRadius;

            _loginDialogResetEvent.WaitOne();

            // The login panel is still Visible here, so the ModalVisibility setter keeps the
            // overlay; ShowLoginDialog closes it afterwards with HideLoginDialog.
            if (_loginDialogResult != DialogResult.OK || !(_loginDialogArgs is PasswordBox passwordBox))
            {
                ModalVisibility = Visibility.Hidden;
                return null;
            }

            // The password comes from the control passed as the command parameter, since no bound
            // property holds it.
            var password = passwordBox.Password;
            return new GameServerLoginCredentials
            {
                UserName = LoginDialogUserName,
                Password = password
            };
        }

        private void SetResultForLoginDialog(object args, DialogResult dialogResult)
        {
            _loginDialogArgs = args;
            _loginDialogResult = dialogResult;
            // Releases the thread waiting in ShowLoginDialogSync; it needs a show to have created
            // the event first.
            _loginDialogResetEvent.Set();
        }

        public void HideLoginDialog() => HideLoginDialog(true);

        /// <summary>
        /// Blur is cleared even when the overlay is kept, so a follow-up panel must set its own
        /// radius.
        /// </summary>
        public void HideLoginDialog(bool hideModalOverlay)
        {
            LoginDialogVisibility = Visibility.Hidden;
            BlurEffectRadius = 0;

            if (hideModalOverlay)
            {
                ModalVisibility = Visibility.Hidden;
            }
        }

        #endregion

        #region WebBrowserDialog

        public Visibility WebBrowserDialogVisibility
        {
            get => _webBrowserDialogVisibility;
            set => SetField(ref _webBrowserDialogVisibility, value);
        }

        /// <summary>
        /// Set by ModalControl when it loads, from its wbMainBrowser element; null until then.
        /// </summary>
        public System.Windows.Controls.WebBrowser WebBrowser { get; set; }

        #endregion

        #region DeviceBatchView

        public Visibility DeviceBatchViewVisibility
        {
            get => _deviceBatchViewVisibility;
            set => SetField(ref _deviceBatchViewVisibility, value);
        }

        /// <summary>
        /// Creates a fresh BatchProcessingViewModel for each show, so run/stop state does not carry
        /// over from a previous batch.
        /// </summary>
        public void ShowBatchView(ObjectProcessingTaskList tasks)
        {
            DeviceBatchViewModel = new BatchProcessingViewModel(tasks);
            DeviceBatchViewVisibility = Visibility.Visible;
            ModalVisibility = Visibility.Visible;
            BlurEffectRadius = DefaultBlurRadius;
        }

        public void HideBatchView()
        {
            DeviceBatchViewVisibility = Visibility.Hidden;
            ModalVisibility = Visibility.Hidden;
            BlurEffectRadius = 0;
            // After this, the Run and Stop commands do nothing because of the null-conditional
            // calls.
            DeviceBatchViewModel = null;
        }

        public BatchProcessingViewModel DeviceBatchViewModel
        {
            get => _deviceBatchViewModel;
            set => SetField(ref _deviceBatchViewModel, value);
        }

        private void BatchProcessingRun()
        {
            DeviceBatchViewModel?.Run();
        }

        private void BatchProcessingStop()
        {
            DeviceBatchViewModel?.Stop();
        }

        #endregion

        #region YesNoMessageBox

        public Visibility YesNoMessageBoxVisibility
        {
            get => _yesNoMessageBoxVisibility;
            set => SetField(ref _yesNoMessageBoxVisibility, value);
        }

        public YesNoDialogModel YesNoDialogModel
        {
            get => _yesNoDialogModel;
            set => SetField(ref _yesNoDialogModel, value);
        }

        /// <summary>
        /// Blocks until Yes or No is chosen, then hides the box itself and returns the choice; like
        /// the other sync dialogs it needs the commands to run on another thread.
        /// </summary>
        public YesNoDialogResult ShowYesNoMessage(YesNoDialogModel message)
        {
            _yesNoDialogResetEvent = new ManualResetEvent(false);

            YesNoDialogModel = message;
            YesNoMessageBoxVisibility = Visibility.Visible;
            ModalVisibility = Visibility.Visible;
            BlurEffectRadius = DefaultBlurRadius;

            _yesNoDialogResetEvent.WaitOne();
            HideYesNoMessageBox();
            // The result was stored before the event was set, so the value read here is the one
            // chosen for this call.
            return _yesNoDialogResult;
        }

        private void SetResultForYesNoMessageBox(YesNoDialogResult dialogResult)
        {
            _yesNoDialogResult = dialogResult;
            _yesNoDialogResetEvent.Set();
        }

        private void HideYesNoMessageBox()
        {
            YesNoMessageBoxVisibility = Visibility.Hidden;
            ModalVisibility = Visibility.Hidden;
            BlurEffectRadius = 0;
        }

        #endregion

        #region ExceptionBox

        public Visibility ExceptionBoxVisibility
        {
            get => _exceptionBoxVisibility;
            set => SetField(ref _exceptionBoxVisibility, value);
        }

        public string ExceptionBoxMessage
        {
            get => _exceptionBoxMessage;
            set => SetField(ref _exceptionBoxMessage, value);
        }

        /// <summary>
        /// Each exception's ToString, with its stack trace, goes on its own line; an empty list
        /// gives an empty message but still opens the box.
        /// </summary>
        public void ShowExceptionList(List<Exception> exceptions)
        {
            var message = string.Join(Environment.NewLine, exceptions.Select(e => e.ToString()));
            ExceptionBoxMessage = message;
            ExceptionBoxVisibility = Visibility.Visible;
            ModalVisibility = Visibility.Visible;
            BlurEffectRadius = DefaultBlurRadius;
        }

        private void HideExceptionBox()
        {
            ExceptionBoxVisibility = Visibility.Hidden;
            ModalVisibility = Visibility.Hidden;
            BlurEffectRadius = 0;
            // Clears the log's collected exceptions once the user has dismissed them.
            _log?.ClearExceptions();
        }

        #endregion

        #region ProgressBar

        public Visibility ProgressBarVisibility
        {
            get => _progressBarVisibility;
            set => SetField(ref _progressBarVisibility, value);
        }

        public int ProgressBarValue
        {
            get => _progressBarValue;
            set => SetField(ref _progressBarValue, value);
        }

        public bool Cancellable
        {
            get => _cancellable;
            set => SetField(ref _cancellable, value);
        }

        /// <summary>
        /// Does not reset ProgressBarValue; it starts from what HideProgressBar left, which is 0
        /// after any hide.
        /// </summary>
        public void ShowProgressBar(bool cancellable)
        {
            Cancellable = cancellable;
            ProgressBarVisibility = Visibility.Visible;
            ModalVisibility = Visibility.Visible;
            BlurEffectRadius = DefaultBlurRadius;
        }

        /// <summary>
        /// The bar only moves forward: values at or below the current one are ignored. Example: 30,
        /// then 20 leaves 30; 100 or more (say 120) is stored, then HideProgressBar hides the panel
        /// and resets the value to 0.
        /// </summary>
        public void SetProgressBarValue(int value)
        {
            if (value > ProgressBarValue)
                ProgressBarValue = value;

            if (value >= 100)
                HideProgressBar();
        }

        private void HideProgressBar()
        {
            ProgressBarVisibility = Visibility.Hidden;
            ModalVisibility = Visibility.Hidden;
            BlurEffectRadius = 0;
            ProgressBarValue = 0;
        }

        /// <summary>
        /// Hides before raising ProgressBarCancelled, so the panel is gone when subscribers run;
        /// the operation itself is only signalled here, not stopped.
        /// </summary>
        private void CancelProgressBar()
        {
            HideProgressBar();
            ProgressBarCancelled?.Invoke();
        }

        #endregion

        #region EditPlayer

        public Visibility EditPlayerControlVisibility
        {
            get => _editPlayerControlVisibility;
            set => SetField(ref _editPlayerControlVisibility, value);
        }

        public PlayerViewModel EditPlayerViewModel
        {
            get => _editPlayerViewModel;
            set => SetField(ref _editPlayerViewModel, value);
        }

        /// <summary>
        /// The view model reports through GotResult; unsubscribing first keeps one subscription
        /// when the same player view model is shown again.
        /// </summary>
        public void ShowEditPlayerDialog(PlayerViewModel playerViewModel, EditPlayerEventHandler handler)
        {
            _editPlayerEventHandler = handler;

            EditPlayerViewModel = playerViewModel;
            EditPlayerControlVisibility = Visibility.Visible;
            ModalVisibility = Visibility.Visible;
            BlurEffectRadius = DefaultBlurRadius;

            playerViewModel.GotResult -= PlayerViewModelGotResult;
            playerViewModel.GotResult += PlayerViewModelGotResult;
        }

        /// <summary>
        /// Invalid keeps the edit form open and stacks an OK message on it; any other result closes
        /// the form, sets Ok to whether the result was Ok, and passes the view model to the stored
        /// handler.
        /// </summary>
        private void PlayerViewModelGotResult(EditPlayerDialogResult result)
        {
            if (result == EditPlayerDialogResult.Invalid)
            {
                var title = LocalizationHelper.GetTitleByKey("EditPlayer");
                var message = LocalizationHelper.GetMessageByKey("EditPlayerValidation");

                ShowOkMessage(title, message);

                return;
            }

            EditPlayerControlVisibility = Visibility.Hidden;
            ModalVisibility = Visibility.Hidden;
            BlurEffectRadius = 0;

            // Uses the EditPlayerViewModel property, the one currently shown, not necessarily the
            // instance that raised the event.
            EditPlayerViewModel.Ok = result == EditPlayerDialogResult.Ok;

            // The handler may be null; the form is closed either way.
            _editPlayerEventHandler?.Invoke(EditPlayerViewModel);
        }

        #endregion

        #region AddFieldDevice
        public Visibility AddFieldDeviceControlVisibility
        {
            get => _addFieldDeviceControlVisibility;
            set => SetField(ref _addFieldDeviceControlVisibility, value);
        }

        public FieldDeviceViewModel FieldDevice
        {
            get => _fieldDevice;
            set => SetField(ref _fieldDevice, value);
        }

        /// <summary>
        /// Non-blocking like the edit-player dialog; the result arrives through the device's
        /// GotResult event.
        /// </summary>
        public void ShowAddFieldDeviceDialog(FieldDeviceViewModel fieldDevice, AddFieldDeviceEventHandler handler)
        {
            FieldDevice = fieldDevice;

            AddFieldDeviceControlVisibility = Visibility.Visible;
            ModalVisibility = Visibility.Visible;
            BlurEffectRadius = DefaultBlurRadius;

            // A new handler is attached on every call and never removed, so a device shown twice
            // runs both handlers on its next result. Each writes Ok to the FieldDevice property
            // current at that moment.
            fieldDevice.GotResult += (ok) =>
            {
                AddFieldDeviceControlVisibility = Visibility.Hidden;
                ModalVisibility = Visibility.Hidden;
                BlurEffectRadius = 0;

                FieldDevice.Ok = ok;

                handler?.Invoke(FieldDevice);
            };
        }

        #endregion

        #region InputDialog

        public Visibility InputDialogVisibility
        {
            get => _inputDialogVisibility;
            set => SetField(ref _inputDialogVisibility, value);
        }

        public string InputDialogTitle
        {
            get => _inputDialogTitle;
            set => SetField(ref _inputDialogTitle, value);
        }

        public string InputDialogText
        {
            get => _inputDialogText;
            set => SetField(ref _inputDialogText, value);
        }

        /// <summary>
        /// Blocks like ShowLoginDialogSync. Returns null for Cancel, and for OK the entered text or
        /// an empty string when nothing was typed, so callers can tell the two apart.
        /// </summary>
        public string ShowInputDialogSync(string title)
        {
            // Clears the previous answer so an untouched field reads as empty rather than as the
            // last call's text.
            InputDialogText = null;
            _inputDialogResetEvent = new ManualResetEvent(false);
            InputDialogVisibility = Visibility.Visible;
            ModalVisibility = Visibility.Visible;
            BlurEffectRadius = DefaultBlurRadius;
            InputDialogTitle = title;

            _inputDialogResetEvent.WaitOne();

            if (_inputDialogResult != DialogResult.OK)
            {
                // On cancel the dialog and overlay are closed here; on OK the caller decides
                // whether to keep the overlay.
                HideInputDialog(true);
                return null;
            }

            return InputDialogText ?? "";
        }

        private void SetResultForInputDialog(DialogResult dialogResult)
        {
            _inputDialogResult = dialogResult;
            _inputDialogResetEvent.Set();
        }

        public void HideInputDialog(bool hideModalOverlay = true)
        {
            InputDialogVisibility = Visibility.Hidden;
            BlurEffectRadius = 0;

            if (hideModalOverlay)
            {
                ModalVisibility = Visibility.Hidden;
            }
        }

        #endregion

        #region Social receivers

        /// <summary>
        /// On cancel the overlay is closed fully; on success HideLoginDialog(false) keeps the
        /// overlay for whatever step follows sign-in.
        /// </summary>
        public LoginCredentials ShowLoginDialog()
        {
            var title = LocalizationHelper.GetTitleByKey("Social.SignInTitle");
            var credentials = ShowLoginDialogSync(title);

            if (credentials == null)
            {
                HideLoginDialog();
                return LoginCredentials.GenerateCancelled();
            }

            HideLoginDialog(false);

            return LoginCredentials.GenerateOk(credentials.UserName, credentials.Password);
        }

        public InputDialogResult ShowGroupIdInputDialog()
        {
            var title = LocalizationHelper.GetTitleByKey("Social.EnterVkGroupId");
            var input = ShowInputDialogSync(title);
            // Hides only the panel and keeps the overlay; on the cancel path ShowInputDialogSync
            // has already closed both.
            HideInputDialog(false);

            if (input == null)
            {
                return InputDialogResult.GenerateCancelled();
            }

            return InputDialogResult.GenerateOk(input);
        }

        public InputDialogResult ShowTwoFactorInputDialog(bool lastCodeWasInvalid = false)
        {
            var initQuery = LocalizationHelper.GetMessageByKey("Social.EnterTwoFactorVerificationCode");
            var invalidQuery = LocalizationHelper.GetMessageByKey("Social.InvalidTwoFactorVerificationCode");

            // lastCodeWasInvalid swaps the prompt for the retry message; either way the same input
            // dialog is shown.
            var query = lastCodeWasInvalid ? invalidQuery : initQuery;

            var input = ShowInputDialogSync(query);
            HideInputDialog(false);

            if (input == null)
            {
                return InputDialogResult.GenerateCancelled();
            }

            return InputDialogResult.GenerateOk(input);
        }

        /// <summary>
        /// Same as ShowLoadingIndicator with an uploading title and no timeout, so it stays until
        /// hidden explicitly.
        /// </summary>
        public void ShowUploadingIndicator()
        {
            var title = LocalizationHelper.GetTitleByKey("Uploading");
            ShowLoadingIndicator(title);
        }

        public InputDialogResult ShowCommentInputDialog()
        {
            var title = LocalizationHelper.GetTitleByKey("Social.Comment");
            var comment = ShowInputDialogSync(title);
            HideInputDialog(false);

            if (comment == null)
            {
                return InputDialogResult.GenerateCancelled();
            }

            return InputDialogResult.GenerateOk(comment);
        }

        /// <summary>
        /// Returns Success with a fixed token string at once, without showing the authorization
        /// view or asking the user.
        /// </summary>
        public SocialPublishAuthorizeResult Authorize()
        {
            var token = "<FACEBOOK_ACCESS_TOKEN>";
            return new SocialPublishAuthorizeResult(SocialPublishAuthorizeResultEnum.Success, token);
        }

        private Action _webBrowserDialogCanceledCallback;

        /// <summary>
        /// Only shows the browser panel; it does not raise ModalVisibility or the blur, and the
        /// stored callback runs only if the user cancels.
        /// </summary>
        public void ShowAuthorizationView(Action cancelledCallback)
        {
            _webBrowserDialogCanceledCallback = cancelledCallback;
            WebBrowserDialogVisibility = Visibility.Visible;
        }

        public void HideAuthorizationView()
        {
            WebBrowserDialogVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// Invokes the callback before hiding, so the callback runs while the view is still shown.
        /// </summary>
        private void WebBrowserDialogCancel()
        {
            _webBrowserDialogCanceledCallback?.Invoke();
            HideAuthorizationView();
        }
        #endregion
    }
}
