/*
 * Runs a list of object-processing tasks as a batch that the user can select, start and stop, and
 * exposes counts and button-enable flags for binding. The main constructor wraps each
 * ObjectProcessingTask from an ObjectProcessingTaskList in an ObjectBatchProcessingItem and gives
 * every item two callbacks: one refreshes the counts and flags, the other reports results. Run
 * works on a thread-pool task: it resets every item, queues the selected ones and starts them in
 * list order under an optional parallel limit. Stop sets a shared flag that the Run loop checks
 * before each start, then stops each selected item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ObreFen.WPF
{
    public class BatchProcessingViewModel : BaseModalViewModel
    {
        /// <summary>
        /// Upper bound on items in InProgress at once during Run. Zero or a negative value means no
        /// limit, because the wait loop is then skipped.
        /// </summary>
        private int _parallelExecutionsCount;
        private int _selectedCount;
        private int _doneCount;
        private bool _isAllSelected;
        /// <summary>
        /// Set by Stop and cleared at the start of each Run. It is read by the Run loop on another
        /// thread and by IsStopEnabled.
        /// </summary>
        private bool _isStopRequested;

        public RelayCommand RunCommand { get; set; }
        public RelayCommand StopCommand { get; set; }

        private List<ObjectBatchProcessingItem> _items = new List<ObjectBatchProcessingItem>();

        public BatchProcessingViewModel(ObjectProcessingTaskList tasks, int maxAttempts)
        {
            RunCommand = new RelayCommand((o) => Run());
            StopCommand = new RelayCommand((o) => Stop());

            Action stateChangedCallback = () =>
            {
                UpdateProperties();
            };

            // Passed to every item. Results go to the task list's callback only when every
            // selected item is in Success: for example, three selected items with one in Error
            // give no callback. Unselected items are ignored both in the check and in the result
            // list.
            Action completedCallback = () =>
            {
                if (_items.Where(i => i.IsSelected).All(i => i.State == ObjectBatchProcessingState.Success))
                {
                    List<object> resultsToCallback = _items.Where(i => i.IsSelected && i.State == ObjectBatchProcessingState.Success).Select(i => i.Result).ToList();
                    tasks.CompletedCallback?.Invoke(resultsToCallback);
                }
            };

            _items = tasks.Tasks.Select(d => new ObjectBatchProcessingItem(
                d.Item.Name,
                d.Task,
                stateChangedCallback,
                completedCallback,
                tasks.UseIndeterminateProgress,
                d.Log,
                d.IsSelectedByDefault,
                maxAttempts,
                d.AttemptTimeoutSec)).ToList();
            _parallelExecutionsCount = tasks.ParallelExecutionsCount;
        }

        /// <summary>
        /// Recomputes both counts and raises change notifications for the computed flags. Those
        /// flags have no setters, so they notify only here and, for IsStopEnabled, in Stop.
        /// </summary>
        private void UpdateProperties()
        {
            DoneCount = _items.Count(i => i.State == ObjectBatchProcessingState.Success);
            SelectedCount = _items.Count(i => i.IsSelected);
            OnPropertyChanged(nameof(IsRunEnabled));
            OnPropertyChanged(nameof(IsStopEnabled));
            OnPropertyChanged(nameof(IsCloseEnabled));
            OnPropertyChanged(nameof(IsAllSelected));
            OnPropertyChanged(nameof(IsInProgress));
        }

        /// <summary>
        /// Holds sample data of five fixed items in mixed states. RunCommand and StopCommand stay
        /// unset and _parallelExecutionsCount stays zero.
        /// </summary>
        public BatchProcessingViewModel()
        {
            var stateChangedCallback = (Action)(() =>
            {
                DoneCount = _items.Count(i => i.State == ObjectBatchProcessingState.Success);
                SelectedCount = _items.Count(i => i.IsSelected);
            });

            _items = new List<ObjectBatchProcessingItem>()
            {
                    new ObjectBatchProcessingItem("Test name 1", 20, 1, ObjectBatchProcessingState.InProgress, stateChangedCallback, 5),
                    new ObjectBatchProcessingItem("Test name 2", 100, 2, ObjectBatchProcessingState.Success, stateChangedCallback, 5),
                    new ObjectBatchProcessingItem("Test name 3", 50, 3, ObjectBatchProcessingState.Idle, stateChangedCallback, 5),
                    new ObjectBatchProcessingItem("Test name 4", 90, 5, ObjectBatchProcessingState.Error, stateChangedCallback, 5),
                    new ObjectBatchProcessingItem("Test name 5", 100, 2, ObjectBatchProcessingState.Success, stateChangedCallback, 5),
            };
            DoneCount = _items.Count(i => i.State == ObjectBatchProcessingState.Success);
        }

        public List<ObjectBatchProcessingItem> Items { get => _items; set => SetField(ref _items, value); }
        public int SelectedCount { get => _selectedCount; set => SetField(ref _selectedCount, value); }
        public int DoneCount { get => _doneCount; set => SetField(ref _doneCount, value); }

        /// <summary>
        /// The getter is computed from the items and is true for an empty list, so the backing
        /// field only carries the setter's notification. Setting the property selects or clears
        /// every item.
        /// </summary>
        public bool IsAllSelected
        {
            get => _items.All(i => i.IsSelected);
            set
            {
                SetField(ref _isAllSelected, value);
                foreach (var item in Items)
                {
                    item.IsSelected = value;
                }
            }
        }

        /// <summary>
        /// Run is allowed only when nothing is Queued or InProgress and at least one item is
        /// selected. Close uses the same idle rule without the selection check.
        /// </summary>
        public bool IsRunEnabled =>
            !_items.Any(i => i.State == ObjectBatchProcessingState.InProgress || i.State == ObjectBatchProcessingState.Queued) && _items.Any(i => i.IsSelected);
        public bool IsStopEnabled =>
            !_isStopRequested && _items.Any(i => i.State == ObjectBatchProcessingState.InProgress || i.State == ObjectBatchProcessingState.Queued);
        public bool IsCloseEnabled => !_items.Any(i => i.State == ObjectBatchProcessingState.InProgress || i.State == ObjectBatchProcessingState.Queued);
        public bool IsInProgress => _items.Any(i => i.State == ObjectBatchProcessingState.InProgress || i.State == ObjectBatchProcessingState.Queued);

        /// <summary>
        /// Returns at once. The loop runs on a thread-pool task, so its sleeps block that task and
        /// not the caller.
        /// </summary>
        public void Run()
        {
            var runMethod = new Action(() =>
            {
                _isStopRequested = false;

                // Every item is reset, not only the selected ones, so results from a previous run
                // are cleared before the counts are taken again.
                _items.ForEach(i => i.Reset());
                var items = _items.Where(i => i.IsSelected).ToList();
                items.ForEach(i => i.State = ObjectBatchProcessingState.Queued);

                foreach (var item in items.ToList())
                {
                    // With a limit of 2 and five selected items, the first two start. The third
                    // then waits, rechecking each second, until fewer than two items are
                    // InProgress.
                    if (_parallelExecutionsCount > 0)
                    {
                        while (items.Count(i => i.State == ObjectBatchProcessingState.InProgress) >= _parallelExecutionsCount)
                        {
                            Thread.Sleep(1000);
                        }
                    }
                    // Checked after any wait and before each start, so items still Queued when
                    // Stop is pressed are never started. The early return refreshes the bound
                    // flags first.
                    if (_isStopRequested)
                    {
                        UpdateProperties();
                        return;
                    }
                    item.RunAsync();
                    // Spaces consecutive starts 200 ms apart.
                    Thread.Sleep(200);
                }
            });
            Task.Run(runMethod);
        }

        /// <summary>
        /// Only the selected items are stopped, and these are the only items Run can have queued.
        /// </summary>
        public void Stop()
        {
            _isStopRequested = true;
            OnPropertyChanged(nameof(IsStopEnabled));
            foreach (var item in _items.Where(i => i.IsSelected).ToList())
            {
                item.Stop();
            }
        }
    }

    /// <summary>
    /// Input for the main BatchProcessingViewModel constructor: the tasks, the progress mode, a
    /// parallel limit (default 0, meaning unlimited) and an optional callback. The callback
    /// receives the Result of each selected item once all of them succeed.
    /// </summary>
    public class ObjectProcessingTaskList
    {
        public ObjectProcessingTaskList(List<ObjectProcessingTask> tasks, bool useIndeterminateProgress, int parallelExecutionsCount = 0, Action<List<object>> completedCallback = null)
        {
            Tasks = tasks;
            UseIndeterminateProgress = useIndeterminateProgress;
            ParallelExecutionsCount = parallelExecutionsCount;
            CompletedCallback = completedCallback;

        }

        public List<ObjectProcessingTask> Tasks { get; set; }
        public bool UseIndeterminateProgress { get; set; }
        public int ParallelExecutionsCount { get; set; }
        public Action<List<Object>> CompletedCallback { get; set; }
    }
}
