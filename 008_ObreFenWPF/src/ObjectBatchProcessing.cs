/*
 * The items of the batch processing dialog. An ObjectProcessingTask names an item (a device or a
 * slot) and the work to run on it; an ObjectBatchProcessingItem runs that work for the dialog,
 * retrying a failed run up to the dialog's attempt limit with the task's pause (seconds) between
 * attempts, reporting its progress, and holding the result a successful run produced.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public enum ObjectBatchProcessingState
    {
        Idle,
        Queued,
        InProgress,
        Success,
        Error,
        Stopped
    }

    public enum ObjectProcessCheckboxType
    {
        NoCheckbox,
        CheckboxForAllWithoutWarning,
        CheckboxForAllWithWarning
    }

    /// <summary>
    /// Holds what one batch item needs: the item, whether it starts selected, the work to run, the
    /// pause in seconds between retry attempts, and the log.
    /// </summary>
    public class ObjectProcessingTask
    {
        public ObjectProcessingTask(IBatchItem item, bool isSelectedByDefault, Func<IProgressNotifyModel, Task<IResult>> task, int attemptTimeoutSec, ILog log)
        {
            Item = item;
            IsSelectedByDefault = isSelectedByDefault;
            Task = task;
            AttemptTimeoutSec = attemptTimeoutSec;
            Log = log;
        }

        public IBatchItem Item { get; }
        public bool IsSelectedByDefault { get; }
        public Func<IProgressNotifyModel, Task<IResult>> Task { get; }
        public int AttemptTimeoutSec { get; }
        public ILog Log { get; }
    }

    /// <summary>
    /// The item passes itself to its task as the IProgressNotifyModel. The task's progress and text
    /// reports therefore update Progress and Message. The loading-indicator and progress-bar calls
    /// do nothing.
    /// </summary>
    public class ObjectBatchProcessingItem : BaseViewModel, IProgressNotifyModel
    {
        private readonly Func<IProgressNotifyModel, Task<IResult>> _task;
        private readonly Action _stateChangedCallback;
        private readonly Action _completedCallback;
        private readonly ILog _log;
        private readonly int _attemptTimeoutSec;
        private ObjectBatchProcessingState _state;
        private bool _isSelected;
        private bool _stopRequested;
        private int _progress;
        private int _attempt;
        private string _message;

        public ObjectBatchProcessingItem(string name, Func<IProgressNotifyModel, Task<IResult>> task, Action stateChangedCallback, Action completedCallback,
            bool useIndeterminateProgress, ILog log, bool isSelected, int maxAttempts, int attemptTimeoutSec)
        {
            Name = name;
            _task = task;
            _stateChangedCallback = stateChangedCallback;
            _completedCallback = completedCallback;
            UseIndeterminateProgress = useIndeterminateProgress;
            _log = log;
            _isSelected = isSelected;
            MaxAttempts = maxAttempts;
            _attemptTimeoutSec = attemptTimeoutSec;
        }

        /// <summary>
        /// Sets progress, attempt and state directly. The task, log and completion callback stay
        /// null, and the item starts unselected.
        /// </summary>
        public ObjectBatchProcessingItem(string name, int progress, int attempt, ObjectBatchProcessingState state, Action stateChangedCallback, int maxAttempts)
        {
            Name = name;
            _progress = progress;
            _attempt = attempt;
            _state = state;
            _stateChangedCallback = stateChangedCallback;
            MaxAttempts = maxAttempts;
        }

        public event Action ProgressBarCancelled;

        public string Name { get; }
        public int MaxAttempts { get; }
        public bool UseIndeterminateProgress { get; }
        public object Result { get; private set; }
        public bool IsIndeterminate => UseIndeterminateProgress && State == ObjectBatchProcessingState.InProgress;
        public int Progress { get => _progress; private set => SetField(ref _progress, value); }
        public int Attempt { get => _attempt; private set => SetField(ref _attempt, value); }
        public string Message { get => _message; private set => SetField(ref _message, value); }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // The callback runs on every set, even when the value is unchanged.
                SetField(ref _isSelected, value);
                _stateChangedCallback?.Invoke();
            }
        }

        public ObjectBatchProcessingState State
        {
            get => _state;
            set
            {
                // IsIndeterminate is derived from State, so its change is raised together with
                // State's.
                SetField(ref _state, value, nameof(State), nameof(IsIndeterminate));
                _stateChangedCallback?.Invoke();
            }
        }

        /// <summary>
        /// Clears the stop flag and the previous outcome so the item can run again. State is set
        /// last, so the state callback sees the cleared values.
        /// </summary>
        public void Reset()
        {
            _stopRequested = false;
            Result = null;
            Progress = 0;
            Attempt = 0;
            Message = null;
            State = ObjectBatchProcessingState.Idle;
        }

        /// <summary>
        /// Only a queued item moves to Stopped at once. An item in progress finishes its current
        /// attempt, or its pause, before the loop sees the flag.
        /// </summary>
        public void Stop()
        {
            _stopRequested = true;
            ProgressBarCancelled?.Invoke();
            if (State == ObjectBatchProcessingState.Queued)
            {
                State = ObjectBatchProcessingState.Stopped;
            }
        }

        /// <summary>
        /// The loop runs on a thread-pool thread, so property changes and both callbacks are raised
        /// from that thread.
        /// </summary>
        public Task RunAsync() => Task.Run(async () =>
        {
            State = ObjectBatchProcessingState.InProgress;
            // Example with MaxAttempts 3 and a pause of 5 s: attempts 1, 2 and 3 run, with a 5 s
            // pause after the first two and none after the last. With MaxAttempts 0, the task is
            // never called and the item ends in Error.
            while (!_stopRequested && Attempt < MaxAttempts)
            {
                Attempt++;
                Progress = 0;
                try
                {
                    var result = await _task(this);
                    if (result.Ok)
                    {
                        // The result is unwrapped from an ObjectResult. If the result is no
                        // ObjectResult, or its content is null, the result itself is kept.
                        Result = (result as ObjectResult)?.Content ?? result;
                        Progress = 100;
                        Message = result.Message;
                        State = ObjectBatchProcessingState.Success;
                        _completedCallback?.Invoke();
                        return;
                    }
                    // A result that is not Ok keeps its message and falls through to the retry
                    // check, just as a thrown exception does.
                    Message = result.Message;
                }
                catch (Exception ex)
                {
                    _log?.Exception(ex);
                    Message = ex.Message;
                }
                if (Attempt < MaxAttempts && !_stopRequested)
                {
                    // The sleep blocks the pool thread for the whole pause. A Stop during the
                    // pause takes effect only after the pause ends.
                    Thread.Sleep(TimeSpan.FromSeconds(_attemptTimeoutSec));
                }
            }
            // The stop flag decides between Stopped and Error. The completion callback runs here
            // as it does on success, so it fires once per run whatever the outcome.
            State = _stopRequested ? ObjectBatchProcessingState.Stopped : ObjectBatchProcessingState.Error;
            _completedCallback?.Invoke();
        });

        public void ShowLoadingIndicator() { }
        public void ShowLoadingIndicator(TimeSpan timeout) { }
        public void HideLoadingIndicator() { }
        public void ShowProgressBar(bool cancellable) { }
        /// <summary>
        /// These two calls are how the running task reports progress and text into this item.
        /// </summary>
        public void SetProgressBarValue(int value) => Progress = value;
        public void SetProgressBarText(string value) => Message = value;
    }
}
