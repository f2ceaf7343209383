/*
 * Drives a single-device read of local game statistics and exposes its progress as bindable state.
 * ReadStatsCommand calls ReadStats, which sets InProgress and asks the service for the device's
 * raw statistics. The outcome goes to SetReadingResult, which switches to Success or Error. The
 * State setter is the one place that derives read button visibility and retry availability, so
 * every state change goes through it. Text passed to SetProgressBarText also becomes StateMessage,
 * but only while a read is in progress. Reset and SetQueuedState let outside code move the item
 * back to Idle or to Queued.
 */
using System.Net.NetworkInformation;
using System;
using ObreFen.Common;
using ObreFen.Service;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ObreFen.WPF
{
    public class DeviceReadingLocalStatsViewModel : BaseViewModel, IProgressNotifyModel
    {
        private readonly PhysicalAddress _deviceUniqueId;
        private readonly IObreFenService _service;

        private ObjectBatchProcessingState _state;
        private bool _isRetryButtonEnabled;
        private string _stateMessage;
        private LocalGameStatisticResult _statisticData;
        private int _progressBarValue;
        private string _progressBarText;

        /// <summary>
        /// Starts true so the read button is visible before State is first assigned; after that,
        /// the State setter keeps it in sync.
        /// </summary>
        private bool _isReadButtonVisible = true;

        public DeviceReadingLocalStatsViewModel(PhysicalAddress deviceUniqueId, IObreFenService service)
        {
            _deviceUniqueId = deviceUniqueId;
            _service = service;
            ReadStatsCommand = new RelayCommand(x => ReadStats());
        }

        #region Public Properties

        public RelayCommand ReadStatsCommand { get; set; }
        public RelayCommand StopReadingStatsCommand { get; set; }

        public event Action ProgressBarCancelled;

        public ObjectBatchProcessingState State
        {
            get
            {
                return _state;
            }

            set
            {
                // StateString is named alongside State because its text is derived from State.
                SetField(ref _state, value, "State", "StateString");
                // For example, Success hides the read button and disables retry, Stopped hides the
                // read button but enables retry, and only Idle shows the read button.
                IsReadButtonVisible = value == ObjectBatchProcessingState.Idle;
                IsRetryButtonEnabled = value == ObjectBatchProcessingState.Error || value == ObjectBatchProcessingState.Stopped;

            }
        }

        public bool IsRetryButtonEnabled
        {
            get
            {
                return _isRetryButtonEnabled;
            }

            set
            {
                SetField(ref _isRetryButtonEnabled, value, "IsRetryButtonEnabled");
            }
        }

        public bool IsReadButtonVisible
        {
            get
            {
                return _isReadButtonVisible;
            }

            set
            {
                SetField(ref _isReadButtonVisible, value, "IsReadButtonVisible");
            }
        }

        public string StateString
        {
            get
            {
                return State.GetEnumDescription();
            }
        }

        public string StateMessage
        {
            get
            {
                return _stateMessage;
            }

            set
            {
                SetField(ref _stateMessage, value, "StateMessage");
            }
        }

        public LocalGameStatisticResult StatisticData
        {
            get
            {
                return _statisticData;
            }

            set
            {
                SetField(ref _statisticData, value, "StatisticData");
            }
        }

        public void ShowProgressBar(bool cancellable)
        {
        }

        public void SetProgressBarValue(int value)
        {
            ProgressBarValue = value;
        }

        public void SetProgressBarText(string value)
        {
            ProgressBarText = value;

            // Only during InProgress does the progress text also become the visible state message;
            // in Error or Success, the message set by SetReadingResult is kept.
            if (State == ObjectBatchProcessingState.InProgress)
            {
                StateMessage = ProgressBarText;
            }

        }

        public void ShowLoadingIndicator()
        {
        }

        public void ShowLoadingIndicator(TimeSpan timeout)
        {
        }

        public void HideLoadingIndicator()
        {
        }

        public int ProgressBarValue
        {
            get
            {
                return _progressBarValue;
            }

            set
            {
                SetField(ref _progressBarValue, value, "ProgressBarValue");
            }
        }

        public string ProgressBarText
        {
            get
            {
                return _progressBarText;
            }

            set
            {
                SetField(ref _progressBarText, value, "ProgressBarText");
            }
        }
        #endregion

        #region Private methods

        private async Task ReadStats()
        {
            CancellationTokenSource m_Cts = new CancellationTokenSource();

            State = ObjectBatchProcessingState.InProgress;
            // The service accepts a list of devices, so a one-element array is sent and only the
            // first result is used; an empty result gives null.
            var localResult = (await _service.GetDeviceRawLocalGamesStatistic(new[] { _deviceUniqueId }, m_Cts.Token)).FirstOrDefault();
            // A missing result is replaced by a failure carrying the localized
            // ErrDeviceNotSuitable message, so on this path SetReadingResult always receives a
            // non-null result.
            SetReadingResult((IResult)localResult ?? Result.GenerateFail(LocalizationHelper.GetMessageByKey("ErrDeviceNotSuitable")));

        }

        #endregion

        #region IResetable

        public void SetReadingResult(IResult res)
        {
            // On failure the previous StatisticData is left in place; only the state and the
            // message change.
            if (!res.Ok)
            {
                State = ObjectBatchProcessingState.Error;
                StateMessage = res.Message;
            }
            else
            {
                // If a successful result is not a LocalGameStatisticResult, StatisticData becomes
                // null while State still reports Success.
                var data = res as LocalGameStatisticResult;
                StatisticData = data;
                State = ObjectBatchProcessingState.Success;
                StateMessage = "";
                ProgressBarText = "";
            }
        }

        /// <summary>
        /// Clears the data, messages and progress and returns to Idle, which shows the read button
        /// again.
        /// </summary>
        public void Reset()
        {
            State = ObjectBatchProcessingState.Idle;
            StateMessage = "";
            StatisticData = null;
            ProgressBarText = "";
            ProgressBarValue = 0;
        }

        public void SetQueuedState()
        {
            State = ObjectBatchProcessingState.Queued;
        }

        #endregion
    }
}
