/*
 * Presents a date-filtered list of past game statistics, optionally grouped by game session,
 * together with a game count and a total play time. InitStats records the available date span and
 * sets a two-slider day window, which defaults to the last seven days. It then calls LoadStats,
 * which fetches the records in that window, wraps each one in a view model that shares a
 * per-session view model, sorts them newest first and rebuilds GameStats. The open and delete
 * handlers run on background tasks and call the service. They then navigate, or they edit the
 * shared _gameStatisticViewModels list on the UI thread and recompute the summary.
 */
using ObreFen.Common;
using ObreFen.Common.Extensions;
using ObreFen.Service;
using ObreFen.WPF.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace ObreFen.WPF
{
    public class GameHistoryViewModel : NavigationViewModel
    {
        /// <summary>
        /// Width of the initial window in days; InitStats places the lower slider this many days
        /// below the upper one when the span is long enough.
        /// </summary>
        private const int INITIAL_MAX_SHOW_DAYS = 7;

        private readonly IObreFenService _service;
        private readonly IProgressNotifyModel _progress;

        /// <summary>
        /// Source list behind GameStats; removals from it appear in the view only after
        /// GameStats.Refresh().
        /// </summary>
        private List<GameStatisticShortViewModel> _gameStatisticViewModels;
        /// <summary>
        /// Both slider values are day offsets from _minAvailableStatisticDate, so this field is the
        /// base for LowerDate and UpperDate.
        /// </summary>
        private DateTime _minAvailableStatisticDate;
        private DateTime _maxAvailableStatisticDate;

        public double _lowerDaysValue;
        public double _upperDaysValue;

        private GameStatisticShortViewModel _selectedGameStatistic;
        /// <summary>
        /// Starts as an empty view so bindings have a non-null source before the first LoadStats.
        /// </summary>
        private ListCollectionView _gameStats = new ListCollectionView(new List<GameStatisticShortViewModel>());
        private int _gamesCount;

        private string _gamesFullDuration;

        /// <summary>
        /// Starts true, so the first LoadStats groups its view by session.
        /// </summary>
        private bool _isGroupBySession = true;

        /// <summary>
        /// Session commands receive the bound item as their parameter; a parameter of any other
        /// type reaches the handler as null through the 'as' cast and triggers the not-selected
        /// message.
        /// </summary>
        public GameHistoryViewModel(NavigationController navigationController, IObreFenService service) : base(navigationController)
        {
            _service = service;
            _progress = ModalController.Instance;

            OpenStatsCommand = new RelayCommand(x => OpenStats(), null);
            DeleteStatsCommand = new RelayCommand(x => DeleteStats(), null);
            OpenSessionStatsCommand = new RelayCommand(x => OpenSessionStats(x as GameSessionStatisticViewModel), null);
            DeleteSessionStatsCommand = new RelayCommand(x => DeleteSessionStats(x as GameSessionStatisticViewModel), null);
            ClearStatisticCommand = new RelayCommand(x => ClearStatistic(), null);
        }

        /// <summary>
        /// Leaves the service, progress notifier and commands unset, so none of the loading or
        /// command paths can run on an instance built this way.
        /// </summary>
        public GameHistoryViewModel() : base(null) { }

        /// <summary>
        /// Items built for one session in a LoadStats pass share one GameSessionStatisticViewModel
        /// instance, so grouping by that property gives one group per session. The first item,
        /// which is the newest after sorting, has its group expanded.
        /// </summary>
        private void GroupBySession()
        {
            if (_gameStatisticViewModels != null && _gameStatisticViewModels.Count > 0)
                _gameStatisticViewModels[0].IsGroupExpanded = true;
            // LoadStats calls this on a freshly created view, which has no group descriptions yet.
            GameStats?.GroupDescriptions?.Add(new PropertyGroupDescription(nameof(GameStatisticShortViewModel.GameSessionViewModel)));
        }

        private void Ungroup()
        {
            GameStats?.GroupDescriptions?.Clear();
        }

        #region CommandsVars

        public RelayCommand OpenStatsCommand { get; set; }
        public RelayCommand DeleteStatsCommand { get; set; }
        public RelayCommand OpenSessionStatsCommand { get; set; }
        public RelayCommand DeleteSessionStatsCommand { get; set; }
        public RelayCommand ClearStatisticCommand { get; set; }

        #endregion

        #region ViewModelsVars

        public double LowerDaysValue
        {
            get { return _lowerDaysValue; }
            set
            {
                // Floored so the window moves in whole days; LowerDateDisplayText is raised too
                // because it derives from this value. Example: 3.7 is stored as 3, so LowerDate is
                // the minimum date plus three days.
                SetField(ref _lowerDaysValue, Math.Floor(value), nameof(LowerDaysValue), nameof(LowerDateDisplayText));
            }
        }

        public double UpperDaysValue
        {
            get { return _upperDaysValue; }
            set
            {
                SetField(ref _upperDaysValue, Math.Floor(value), nameof(UpperDaysValue), nameof(UpperDateDisplayText));
            }
        }

        public DateTime LowerDate => _minAvailableStatisticDate.AddDays(LowerDaysValue);
        public string LowerDateDisplayText => LowerDate.ToString("dd MMMM yyyy", LanguageManager.Instance.CurrentLanguage);

        public DateTime UpperDate => _minAvailableStatisticDate.AddDays(UpperDaysValue);
        public string UpperDateDisplayText => UpperDate.ToString("dd MMMM yyyy", LanguageManager.Instance.CurrentLanguage);
        /// <summary>
        /// Not floored, and never below 1; a span of 10.5 days gives 10.5, while equal minimum and
        /// maximum dates give 1.
        /// </summary>
        public double MaxAvailableDays => Math.Max(1, (_maxAvailableStatisticDate - _minAvailableStatisticDate).TotalDays);

        public ListCollectionView GameStats
        {
            get => _gameStats;
            set => SetField(ref _gameStats, value, nameof(GameStats));
        }

        public GameStatisticShortViewModel SelectedGameStatistic
        {
            get => _selectedGameStatistic;
            set => SetField(ref _selectedGameStatistic, value, nameof(SelectedGameStatistic));
        }

        public int GamesCount
        {
            get => _gamesCount;
            set => SetField(ref _gamesCount, value, nameof(GamesCount));
        }

        public string GamesFullDuration
        {
            get => _gamesFullDuration;
            set => SetField(ref _gamesFullDuration, value, nameof(GamesFullDuration));
        }

        public bool IsGroupBySession
        {
            get => _isGroupBySession;
            set
            {
                // Grouping is applied to or cleared from the current view only; a later LoadStats
                // replaces the view and reapplies grouping from this flag.
                SetField(ref _isGroupBySession, value, nameof(IsGroupBySession));

                if (value)
                {
                    GroupBySession();
                }
                else
                {
                    Ungroup();
                }
            }
        }

        #endregion

        public override void Navigated(INavigationArguments navigationArguments) { }

        public override void NavigatedFrom() { }

        /// <summary>
        /// Must run before LoadStats, because LowerDate and UpperDate are offsets from the dates
        /// stored here. MaxAvailableDays is raised before the slider values are set so that a bound
        /// maximum is current first.
        /// </summary>
        public async Task InitStats(DateTime minAvailableDate, DateTime maxAvailableDate)
        {
            _minAvailableStatisticDate = minAvailableDate;
            _maxAvailableStatisticDate = maxAvailableDate;

            OnPropertyChanged(nameof(MaxAvailableDays));

            // Example: a 30-day span gives lower 23 and upper 30, which is the last seven days. A
            // 5-day span gives lower 0 and upper 5. A 30.6-day span gives an upper value floored
            // to 30.
            LowerDaysValue = MaxAvailableDays > INITIAL_MAX_SHOW_DAYS ? MaxAvailableDays - INITIAL_MAX_SHOW_DAYS : 0;
            UpperDaysValue = MaxAvailableDays;

            await LoadStats();
        }

        public async Task LoadStats()
        {
            _progress.ShowLoadingIndicator();
            try
            {
                // Records are grouped by session Id so that one session view model is built per
                // session, holding that session's record count.
                var statsGrouped = (await _service.GetGameStatisticShortDataList(LowerDate, UpperDate)).GroupBy(x => x.GameSession.Id);

                _gameStatisticViewModels = new List<GameStatisticShortViewModel>();

                foreach (var group in statsGrouped)
                {
                    // Every group holds at least one record, so First() always finds the session
                    // to wrap.
                    var session = group.First().GameSession;
                    var sessionViewModel = new GameSessionStatisticViewModel(session, group.Count());

                    var stats = group.Select(x => new GameStatisticShortViewModel(x, sessionViewModel));
                    _gameStatisticViewModels.AddRange(stats);
                }

                // Newest first; the expanded group in GroupBySession is the one holding this first
                // item.
                _gameStatisticViewModels = _gameStatisticViewModels.OrderByDescending(x => x.GameStartTime).ToList();

                // A new view replaces the old one rather than refreshing it, which drops any
                // earlier group descriptions.
                GameStats = new ListCollectionView(_gameStatisticViewModels);

                if (IsGroupBySession) GroupBySession();

                GamesCount = _gameStatisticViewModels.Count;
                // Only positive durations are summed. Hours are truncated from TotalHours, so they
                // are not wrapped into days: 26 h 30 min formats as 26 and 30.
                var fullDuration = _gameStatisticViewModels.Where(x => x.GameDuration > TimeSpan.Zero).Sum(x => x.GameDuration);
                GamesFullDuration = String.Format(LocalizationHelper.GetTitleByKey("StatsSummaryFullTimeTitle"), (int)fullDuration.TotalHours, fullDuration.Minutes);
            }
            finally
            {
                // Runs even if the service call throws, so the indicator never stays up after a
                // failed load.
                _progress.HideLoadingIndicator();
            }
        }

        /// <summary>
        /// Fetches the full session, builds its view model and then navigates, all on a background
        /// task; the loading indicator covers both awaits.
        /// </summary>
        private void OpenSessionStats(GameSessionStatisticViewModel gameSession)
        {
            if (gameSession == null)
            {
                ModalController.Instance.ShowLocalizedOkMessage("NotificationTitle", "StatsNotSelected");
                return;
            }

            Task.Run(async () =>
            {
                ModalController.Instance.ShowLoadingIndicator();

                var vm = await GameSessionStatisticViewModel.Create(await _service.GetGameSession(gameSession.Id), _service);

                ModalController.Instance.HideLoadingIndicator();

                _navigationController.NavigateGameStatsSessionView(new GameSessionStatisticNavigationArguments(vm));
            });
        }

        private void DeleteSessionStats(GameSessionStatisticViewModel gameSession)
        {
            if (gameSession == null)
            {
                ModalController.Instance.ShowLocalizedOkMessage("NotificationTitle", "StatsNotSelected");
                return;
            }

            Task.Run(async () =>
            {
                // Declining returns before the indicator is shown, so there is nothing to hide on
                // that path.
                if (ModalController.Instance.ShowLocalizedYesNoMessage("DeleteStatsTitle", "DeleteSessionConfirmation") != YesNoDialogResult.Yes) return;

                ModalController.Instance.ShowLoadingIndicator();

                var result = await _service.DeleteGameSession(gameSession.Id);

                if (result.Ok)
                {
                    // Matching items are copied out first, so the list is not enumerated while the
                    // loop below removes from it.
                    var statsToDelete = _gameStatisticViewModels.Where(x => x.GameSession.Id == gameSession.Id).ToList();

                    // The list backs GameStats, so it is edited on the UI thread and then Refresh
                    // makes the view re-read it; the summary is recomputed the same way as in
                    // LoadStats.
                    SyncNotifyExtension.InvokeInUIThread(() =>
                    {
                        foreach (var item in statsToDelete)
                        {
                            _gameStatisticViewModels.Remove(item);
                        }

                        GameStats.Refresh();

                        GamesCount = _gameStatisticViewModels.Count;
                        var fullDuration = _gameStatisticViewModels.Where(x => x.GameDuration > TimeSpan.Zero).Sum(x => x.GameDuration);
                        GamesFullDuration = String.Format(LocalizationHelper.GetTitleByKey("StatsSummaryFullTimeTitle"), (int)fullDuration.TotalHours, fullDuration.Minutes);
                    });
                }

                // The indicator is hidden in both outcomes; the error message is shown only on
                // failure.
                ModalController.Instance.HideLoadingIndicator();
                if (!result.Ok)
                {
                    ModalController.Instance.ShowOkMessage(LocalizationHelper.ErrorTitle, result.Message);
                }
            });
        }

        private void OpenStats()
        {
            // The selection is captured before Task.Run, so a selection change during the
            // background work does not change which record is opened.
            var stats = SelectedGameStatistic;

            if (stats == null)
            {
                ModalController.Instance.ShowLocalizedOkMessage("NotificationTitle", "StatsNotSelected");
                return;
            }

            Task.Run(async () =>
            {
                ModalController.Instance.ShowLoadingIndicator();

                var vm = new GameStatisticViewModel(await _service.GetGameStatistic(stats.Id), null);

                ModalController.Instance.HideLoadingIndicator();

                _navigationController.NavigateGameStatsResults(new GameStatsResultsNavigationArguments(vm, false));
            });
        }

        private void DeleteStats()
        {
            var stats = SelectedGameStatistic;

            if (stats == null)
            {
                ModalController.Instance.ShowLocalizedOkMessage("NotificationTitle", "StatsNotSelected");
                return;
            }

            Task.Run(async () =>
            {
                if (ModalController.Instance.ShowLocalizedYesNoMessage("DeleteStatsTitle", "DeleteStatsConfirmation") != YesNoDialogResult.Yes) return;

                // Deletes by the record's GameId; on success only this one item is removed
                // locally, without a reload.
                var result = await _service.DeleteGameStatistic(stats.GameId);

                if (result.Ok) SyncNotifyExtension.InvokeInUIThread(() =>
                {
                    _gameStatisticViewModels.Remove(stats);
                    GameStats.Refresh();


                    GamesCount = _gameStatisticViewModels.Count;
                    var fullDuration = _gameStatisticViewModels.Where(x => x.GameDuration > TimeSpan.Zero).Sum(x => x.GameDuration);
                    GamesFullDuration = String.Format(LocalizationHelper.GetTitleByKey("StatsSummaryFullTimeTitle"), (int)fullDuration.TotalHours, fullDuration.Minutes);
                });
            });
        }

        private void ClearStatistic()
        {
            Task.Run(async () =>
            {
                if (ModalController.Instance.ShowLocalizedYesNoMessage("DeleteStatsTitle", "ClearStatsConfirmation") != YesNoDialogResult.Yes) return;
                ModalController.Instance.ShowLoadingIndicator();
                var result = await _service.ClearGameStatistic();

                if (result.Ok)
                {
                    // LoadStats updates the view, so it runs on the dispatcher. InvokeAsync<Task>
                    // yields a Task<Task>, and Unwrap makes the await last until LoadStats
                    // finishes. The indicator shown above is hidden by LoadStats's finally block.
                    await Application.Current.Dispatcher.InvokeAsync<Task>(LoadStats).Task.Unwrap();
                }
                else
                {
                    ModalController.Instance.HideLoadingIndicator();
                }
            });
        }
    }
}
