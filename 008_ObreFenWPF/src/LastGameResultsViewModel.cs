/*
 * Loads game statistics for a date window picked by two sliders, wraps them in per-game view
 * models sorted newest first, and exposes them through a ListCollectionView that can be grouped by
 * session. Both slider values are day offsets from _minAvailableStatisticDate. Forward navigation
 * runs InitStats, which reads the available date range, places the sliders on at most the latest
 * 60 days and then calls LoadStats. LoadStats rebuilds the list and recomputes the game count and
 * total duration. Commands open a game or a session, or delete the selected game after
 * confirmation, with the list updated on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Threading;
using ObreFen.Common;
using ObreFen.Common.Extensions;
using ObreFen.Service;
using ObreFen.WPF.Common;

namespace ObreFen.WPF
{
    public class LastGameResultsViewModel : NavigationViewModel
    {
        /// <summary>
        /// Width in days of the first window; when more days are available, the lower slider starts
        /// this far below the upper end.
        /// </summary>
        private const int INITIAL_MAX_SHOW_DAYS = 60;

        public LastGameResultsViewModel(NavigationController navigationController, IObreFenService service) : base(navigationController)
        {
            _service = service;
            // The main window's modal view model serves as the loading indicator that InitStats
            // and LoadStats show and hide.
            _progress = _navigationController.MainViewModel.ModalViewModel;
            OpenStatsCommand = new RelayCommand(x =>
            {
                this.OpenStats();
            });
            DeleteStatsCommand = new RelayCommand(x =>
            {
                this.DeleteStats();
            });
            OpenSessionStatsCommand = new RelayCommand(x =>
            {
                // The parameter is cast with as, so a parameter of any other type arrives as null
                // and produces the not-selected message.
                this.OpenSessionStats(x as GameSessionStatisticViewModel);
            });
        }

        /// <summary>
        /// Fills the list from MockDataProvider without a service or commands; the min date lies
        /// five days after the max date, so MaxAvailableDays falls back to 1 through its Math.Max
        /// clamp.
        /// </summary>
        public LastGameResultsViewModel() : base()
        {
            var mockModels = MockDataProvider.GameStatistic.Select(x => new GameStatisticViewModel(x)).OrderByDescending(x => x.GameStartTime).ToList();
            GameStats = new ListCollectionView(mockModels);
            GroupBySession();
            _minAvailableStatisticDate = DateTime.Now.AddDays(5);
            _maxAvailableStatisticDate = DateTime.Now;
        }

        /// <summary>
        /// Expands the first (newest) game before adding the grouping; games sharing one
        /// GameSessionViewModel instance end up in the same group.
        /// </summary>
        private void GroupBySession()
        {
            if (_gameStatisticViewModels != null &&
                _gameStatisticViewModels.Count > 0)
            {
                _gameStatisticViewModels[0].IsGroupExpanded = true;
            }
            GameStats?.GroupDescriptions?.Add(new PropertyGroupDescription($"GameSessionViewModel"));
        }

        private void Ungroup()
        {
            GameStats?.GroupDescriptions?.Clear();
        }

        public RelayCommand OpenStatsCommand { get; set; }
        public RelayCommand DeleteStatsCommand { get; set; }
        public RelayCommand OpenSessionStatsCommand { get; set; }

        private readonly IObreFenService _service;
        private readonly IProgressNotifyModel _progress;
        private DateTime _minAvailableStatisticDate { get; set; }
        private DateTime _maxAvailableStatisticDate { get; set; }
        /// <summary>
        /// Offset in days from _minAvailableStatisticDate to the lower edge of the window.
        /// </summary>
        public double _lowerDaysValue;

        public double LowerDaysValue
        {
            get
            {
                return _lowerDaysValue;
            }
            set
            {
                this.SetField(ref this._lowerDaysValue, value);
                // LowerDateDisplayText is computed from this value, so its binding has to be told
                // separately.
                this.OnPropertyChanged(nameof(LowerDateDisplayText));
            }
        }

        public double _upperDaysValue;
        public double UpperDaysValue
        {
            get
            {
                return _upperDaysValue;
            }
            set
            {
                this.SetField(ref this._upperDaysValue, value, nameof(UpperDaysValue), nameof(UpperDateDisplayText));
            }
        }

        /// <summary>
        /// Example: a min date of 1 March and LowerDaysValue 10 give 11 March; fractional slider
        /// values add fractional days.
        /// </summary>
        public DateTime LowerDate => _minAvailableStatisticDate.AddDays(LowerDaysValue);
        public string LowerDateDisplayText => LowerDate.ToString("dd MMMM yyyy", LanguageManager.Instance.CurrentLanguage);

        public DateTime UpperDate => _minAvailableStatisticDate.AddDays(UpperDaysValue);
        public string UpperDateDisplayText => UpperDate.ToString("dd MMMM yyyy", LanguageManager.Instance.CurrentLanguage);

        /// <summary>
        /// Total slider span in days, never below 1, so a range whose ends coincide before
        /// InitStats adds its extra day still yields a usable slider.
        /// </summary>
        public double MaxAvailableDays => Math.Max(1, (this._maxAvailableStatisticDate - this._minAvailableStatisticDate).TotalDays);

        private ListCollectionView _gameStats = new ListCollectionView(new List<GameStatisticViewModel>());
        public ListCollectionView GameStats
        {
            get
            {
                return _gameStats;
            }
            set
            {
                this.SetField(ref this._gameStats, value);
            }
        }

        private GameStatisticViewModel _selectedGameStatistic;
        public GameStatisticViewModel SelectedGameStatistic
        {
            get
            {
                return _selectedGameStatistic;
            }
            set
            {
                this.SetField(ref this._selectedGameStatistic, value);
            }
        }

        private int _gamesCount;
        public int GamesCount
        {
            get
            {
                return _gamesCount;
            }
            set
            {
                this.SetField(ref this._gamesCount, value);
            }
        }

        private string _gamesFullDuration;
        public string GamesFullDuration
        {
            get
            {
                return _gamesFullDuration;
            }
            set
            {
                this.SetField(ref this._gamesFullDuration, value);
            }
        }

        private bool _isGroupBySession = true;
        public bool IsGroupBySession
        {
            get
            {
                return _isGroupBySession;
            }
            set
            {
                this.SetField(ref this._isGroupBySession, value);
                if (value)
                {
                    this.GroupBySession();
                }
                else
                {
                    this.Ungroup();
                }
            }
        }

        private List<GameStatisticViewModel> _gameStatisticViewModels;

        /// <summary>
        /// Back navigation keeps the loaded list and slider positions; only forward navigation
        /// reloads.
        /// </summary>
        public override void Navigated(INavigationArguments navigationArguments)
        {
            if (!navigationArguments.IsBackNavigation)
            {
                this.InitStats();
            }
        }

        public override void NavigatedFrom()
        {
        }

        private async void InitStats()
        {
            _progress.ShowLoadingIndicator();
            var dateRange = await _service.GetGameStatisticDatesRange();
            _minAvailableStatisticDate = dateRange.Item1;
            // Adding a day puts the upper slider's maximum one day past the latest statistic date.
            _maxAvailableStatisticDate = dateRange.Item2.AddDays(1);
            // MaxAvailableDays is computed, so its change is raised by hand before the sliders are
            // set against it.
            this.OnPropertyChanged(nameof(MaxAvailableDays));
            // Example: a 100-day span puts the lower slider at 40 and the upper at 100, showing
            // the last 60 days; a 30-day span starts the lower slider at 0.
            this.LowerDaysValue = MaxAvailableDays > INITIAL_MAX_SHOW_DAYS ? MaxAvailableDays - INITIAL_MAX_SHOW_DAYS : 0;
            this.UpperDaysValue = MaxAvailableDays;
            await LoadStats();
        }

        public async Task LoadStats()
        {
            _progress.ShowLoadingIndicator();

            // Both dates are read before the await, so the query uses the window as it was when
            // the load began.
            var upperDate = UpperDate;
            var lowerDate = LowerDate;
            var FullData = await _service.GetGameStatistic(lowerDate, upperDate);
            _gameStatisticViewModels = new List<GameStatisticViewModel>();
            foreach (var x in FullData)
            {
                // One session view model per returned session, shared by all of its games;
                // grouping by GameSessionViewModel relies on this shared instance.
                var sessionViewModel = new GameSessionStatisticViewModel(x);
                _gameStatisticViewModels.AddRange(x.GameStatistics.Select(gameStatistic => new GameStatisticViewModel(gameStatistic, sessionViewModel)));
            }

            _gameStatisticViewModels = _gameStatisticViewModels.OrderByDescending(x => x.GameStartTime).ToList();
            // A fresh view starts without group descriptions, so grouping is reapplied below when
            // it is switched on.
            GameStats = new ListCollectionView(_gameStatisticViewModels);
            if (this.IsGroupBySession)
            {
                GroupBySession();
            }
            GamesCount = _gameStatisticViewModels.Count;
            var fullDuration = _gameStatisticViewModels.Sum(x => x.GameDuration);
            // Hours are the truncated TotalHours and minutes the Minutes component; 26 h 5 min
            // gives 26 and 5 for the localized template.
            GamesFullDuration = string.Format(LocalizationHelper.GetTitleByKey("StatsSummaryFullTimeTitle"), (int)fullDuration.TotalHours, fullDuration.Minutes);

            _progress.HideLoadingIndicator();
        }

        private void OpenSessionStats(GameSessionStatisticViewModel gameSession)
        {
            if (gameSession == null)
            {
                _navigationController.ShowLocalizedOkMessage("NotificationTitle", "StatsNotSelected");
                return;

            }
            _navigationController.NavigateGameStatsSessionView(new GameSessionStatisticNavigationArguments(gameSession));
        }

        private void OpenStats()
        {
            if (this.SelectedGameStatistic == null)
            {
                _navigationController.ShowLocalizedOkMessage("NotificationTitle", "StatsNotSelected");
                return;

            }
            _navigationController.NavigateGameStatsResults(new GameStatsResultsNavigationArguments(this.SelectedGameStatistic));
        }

        private void DeleteStats()
        {
            // The selection is captured first, so a later change of selection does not alter which
            // game is deleted and removed.
            var stats = SelectedGameStatistic;
            if (stats == null)
            {
                _navigationController.ShowLocalizedOkMessage("NotificationTitle", "StatsNotSelected");
                return;
            }

            // The confirmation dialog and the service call run on a thread-pool thread; only the
            // list and summary changes are sent to the UI thread.
            Task.Run(async () =>
            {
                if (_navigationController.ShowLocalizedYesNoMessageBox("DeleteStatsTitle", "DeleteStatsConfirmation") == Common.CustomDialog.MessageDialogResult.Affirmative)
                {
                    var result = await _service.DeleteGameStatistic(stats.GameId);
                    if (result.Ok)
                    {
                        Action action = () =>
                        {
                            // The view sits over the list, so removing here also takes the game
                            // out of the source collection summed below.
                            this.GameStats.Remove(stats);
                            this.GamesCount = this.GameStats.Count;
                            // Recomputes the total from the remaining games, formatted exactly as
                            // in LoadStats.
                            var fullDuration = this.GameStats.SourceCollection.OfType<GameStatisticViewModel>().Sum(x => x.GameDuration);
                            GamesFullDuration = string.Format(LocalizationHelper.GetTitleByKey("StatsSummaryFullTimeTitle"), (int)fullDuration.TotalHours, fullDuration.Minutes);
                        };
                        action.InvokeInUIThread(DispatcherPriority.Normal);
                    }
                }
            });
        }
    }
}
