/*
 * Drives a fiscal statistics screen with two views over data from IObreFenService: a range chart
 * and a six-week daily grid. InitStats must run first. It stores the available date span, picks
 * the current year and month, and sets a slider window in days counted from the earliest available
 * date. It then builds the chart series and loads both views. Slider moves and period changes
 * shift one end of the window to span 7, 30 or 365 days, then LoadPeriodStats groups the returned
 * items into chart points, labels and a total. Month and year selections rebuild the daily grid.
 */
using ObreFen.Common;
using ObreFen.Service;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Definitions.Series;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Application = System.Windows.Application;
using System.Windows.Documents;
using System.Threading.Tasks;

namespace ObreFen.WPF
{
    public class FiscalStatisticViewModel : LocalizedBaseViewModel
    {
        private readonly IObreFenService _service;
        /// <summary>
        /// Shared modal controller used to show and hide the loading indicator around period loads.
        /// </summary>
        private readonly ModalController _progress;

        /// <summary>
        /// Chart points for the current window, one per grouping key. FillLabels, FillTotal,
        /// FillChartValues and Values all read this list, so it must be assigned before any of them
        /// runs.
        /// </summary>
        private List<FiscalStatisticItem> _fiscalStatisticViewModels;

        private FiscalStatisticItem _totalStats;

        private FiscalStatisticPeriodType _statsPeriod = FiscalStatisticPeriodType.Week;

        private Dictionary<FiscalStatisticAggregationType, string> _aggregationTypesList;

        private FiscalStatisticAggregationType _selectedAggregationType;

        /// <summary>
        /// Width in days of the window InitStats opens at the end of the available range.
        /// </summary>
        private const int INITIAL_MAX_SHOW_DAYS = 7;

        /// <summary>
        /// Day 0 of the slider scale; LowerDate and UpperDate add the slider values to this date.
        /// </summary>
        private DateTime _minAvailableStatisticDate { get; set; }

        private DateTime _maxAvailableStatisticDate { get; set; }

        private SeriesCollection _chartSeries;

        private string[] _labels;

        private LineSeries _mainSeries;

        /// <summary>
        /// Lower slider value in days from _minAvailableStatisticDate. SetLowerDate and
        /// SetStatsPeriod write it directly and raise the notifications themselves.
        /// </summary>
        public double _lowerDaysValue;

        public double _upperDaysValue;

        private List<DateTime> _months;

        /// <summary>
        /// Replaced by the current month in InitStats; only the Month part is used.
        /// </summary>
        private DateTime _selectedMonth = new DateTime(2022, 06, 01);

        private List<DateTime> _years;

        /// <summary>
        /// Replaced in InitStats; only the Year part is used when building the daily grid.
        /// </summary>
        private DateTime _selectedYear = new DateTime(2021, 01, 01);

        private WpfObservableRangeCollection<FiscalStatisticItem> _dailyStatsList;

        private FiscalStatisticItem _selectedDailyStats;

        public FiscalStatisticViewModel(IObreFenService service)
        {
            _service = service;
            _progress = ModalController.Instance;

            this.SetStatsPeriodCommand = new RelayCommand<object>(this.SetStatsPeriod);
        }

        public RelayCommand<object> SetStatsPeriodCommand { get; set; }

        public FiscalStatisticItem TotalStats
        {
            get => _totalStats;
            set => SetField(ref _totalStats, value);
        }

        public FiscalStatisticPeriodType StatsPeriod
        {
            get => _statsPeriod;
            // Raising the three PeriodSelected flags keeps the period toggles in step with every
            // period change.
            private set => SetField(ref _statsPeriod, value, nameof(WeekPeriodSelected), nameof(MonthPeriodSelected), nameof(YearPeriodSelected));
        }

        public bool WeekPeriodSelected
        {
            get => StatsPeriod == FiscalStatisticPeriodType.Week;
        }

        public bool MonthPeriodSelected
        {
            get => StatsPeriod == FiscalStatisticPeriodType.Month;
        }

        public bool YearPeriodSelected
        {
            get => StatsPeriod == FiscalStatisticPeriodType.Year;
        }

        public Dictionary<FiscalStatisticAggregationType, string> AggregationTypesList
        {
            get
            {
                if (_aggregationTypesList == null)
                {
                    // Built on first read and cached, mapping each aggregation value to its UI
                    // text.
                    _aggregationTypesList = LocalExtensions.GetEnumUIValuesList<FiscalStatisticAggregationType>();
                }

                return _aggregationTypesList;
            }
        }

        public FiscalStatisticAggregationType SelectedAggregationType
        {
            get => _selectedAggregationType;
            set
            {
                SetField(ref _selectedAggregationType, value, nameof(WeekPeriodSelected), nameof(MonthPeriodSelected), nameof(YearPeriodSelected));
                // Regroups the current window using the new aggregation type.
                LoadPeriodStats();
            }
        }

        public SeriesCollection ChartSeries
        {
            get => _chartSeries;
            set => SetField(ref _chartSeries, value);
        }

        public string[] Labels
        {
            get => _labels;
            set => SetField(ref _labels, value);
        }

        public Func<double, string> YFormatter { get; set; }

        public double LowerDaysValue
        {
            get => _lowerDaysValue;
            set => SetField(ref _lowerDaysValue, value, nameof(LowerDaysValue), nameof(LowerDateDisplayText));
        }

        public double UpperDaysValue
        {
            get => _upperDaysValue;
            set => SetField(ref _upperDaysValue, value, nameof(UpperDaysValue), nameof(UpperDateDisplayText));
        }

        /// <summary>
        /// Slider values are day offsets: a LowerDaysValue of 23 gives the earliest available date
        /// plus 23 days.
        /// </summary>
        public DateTime LowerDate => _minAvailableStatisticDate.AddDays(LowerDaysValue);

        public string LowerDateDisplayText => LowerDate.ToString("dd MMMM yyyy", LanguageManager.Instance.CurrentLanguage);

        public DateTime UpperDate => _minAvailableStatisticDate.AddDays(UpperDaysValue);

        public string UpperDateDisplayText => UpperDate.ToString("dd MMMM yyyy", LanguageManager.Instance.CurrentLanguage);

        /// <summary>
        /// The whole available span in days. It is at least 1, so the scale keeps a nonzero range
        /// when both dates are equal or unset. TotalDays can be fractional when the dates carry
        /// times.
        /// </summary>
        public double MaxAvailableDays => Math.Max(1, (_maxAvailableStatisticDate - _minAvailableStatisticDate).TotalDays);

        public List<DateTime> Months
        {
            get
            {
                // Built once: twelve first-of-month dates in the year that is current at first
                // read. LoadDailyStats takes only the month from the selection.
                if (_months == null)
                {
                    _months = new List<DateTime>();

                    var currentYear = DateTime.Now.Year;
                    for (int i = 1; i <= 12; i++)
                    {
                        _months.Add(new DateTime(currentYear, i, 1));
                    }
                }

                return _months;
            }
        }

        public DateTime SelectedMonth
        {
            get => _selectedMonth;
            set
            {
                SetField(ref _selectedMonth, value);
                // Rebuilds the daily grid for the newly chosen month.
                LoadDailyStats();
            }
        }

        public List<DateTime> Years
        {
            get
            {
                if (_years == null)
                {
                    // Counts calendar years from the earliest to the latest available date,
                    // inclusive. The list is cached on first read, so it reflects the dates stored
                    // at that moment.
                    var yearsCount = _maxAvailableStatisticDate.Year - _minAvailableStatisticDate.Year + 1;
                    var firstYear = _minAvailableStatisticDate.Year;
                    // Falls back to three years starting with the year before the current one when
                    // fewer than three years are covered or no earliest date is set. For example,
                    // a span inside one calendar year gives a count of 1 and takes this branch.
                    if (yearsCount < 3 || _minAvailableStatisticDate == DateTime.MinValue)
                    {
                        yearsCount = 3;
                        firstYear = DateTime.Now.Year - 1;
                    }

                    _years = Enumerable.Range(firstYear, yearsCount).Select(x => new DateTime(x, 1, 1)).ToList();
                }

                return _years;
            }
        }
        public DateTime SelectedYear
        {
            get => _selectedYear;
            set
            {
                SetField(ref _selectedYear, value);
                // Rebuilds the daily grid for the newly chosen year.
                LoadDailyStats();
            }
        }

        public WpfObservableRangeCollection<FiscalStatisticItem> DailyStatsList
        {
            get => _dailyStatsList;
            set => SetField(ref _dailyStatsList, value);
        }

        public FiscalStatisticItem SelectedDailyStats
        {
            get => _selectedDailyStats;
            set => SetField(ref _selectedDailyStats, value);
        }

        /// <summary>
        /// Creates a new ChartValues from the current point list on every read.
        /// </summary>
        public ChartValues<FiscalStatisticItem> Values => new ChartValues<FiscalStatisticItem>(_fiscalStatisticViewModels);

        public async Task InitStats(DateTime minAvailableDate, DateTime maxAvailableDate)
        {
            _minAvailableStatisticDate = minAvailableDate;
            _maxAvailableStatisticDate = maxAvailableDate;

            // The backing fields are set directly so the SelectedYear and SelectedMonth setters
            // start no extra grid loads; notifications for both are raised after loading. The year
            // falls back to the last listed year when the current year is not in Years.
            _selectedYear = Years.Where(x => x.Year == DateTime.Now.Year).DefaultIfEmpty(Years.Last()).First();
            // Months holds all twelve months, so First always finds the current one.
            _selectedMonth = Months.First(x => x.Month == DateTime.Now.Month);

            // MaxAvailableDays depends on the dates just stored, so bindings to it need a change
            // notification.
            OnPropertyChanged(nameof(MaxAvailableDays));

            // Opens on the last seven days when more are available. With 30 available days the
            // window runs from 23 to 30; with 5 it runs from 0 to 5.
            LowerDaysValue = MaxAvailableDays > INITIAL_MAX_SHOW_DAYS ? MaxAvailableDays - INITIAL_MAX_SHOW_DAYS : 0;
            UpperDaysValue = MaxAvailableDays;

            // The series must exist before LoadPeriodStats, whose FillChartValues assigns values
            // to _mainSeries.
            InitChartSeries();
            await LoadDailyStats();
            await LoadPeriodStats();

            OnPropertyChanged(nameof(SelectedYear));
            OnPropertyChanged(nameof(SelectedMonth));
        }

        public async Task LoadStatsOnLowerLimitChanged()
        {
            // Keeps the period length by recomputing the upper end from the moved lower end, then
            // reloads.
            SetUpperDate();
            await LoadPeriodStats();
        }

        public async Task LoadStatsOnUpperLimitChanged()
        {
            // Keeps the period length by recomputing the lower end from the moved upper end, then
            // reloads.
            SetLowerDate();
            await LoadPeriodStats();
        }

        private async Task LoadPeriodStats()
        {
            // Only year-long windows show the loading indicator, while the hide call runs for
            // every period.
            if (StatsPeriod == FiscalStatisticPeriodType.Year)
            {
                _progress.ShowLoadingIndicator();
            }

            var fiscalStatisticAllItems = await _service.GetFiscalStatistic(LowerDate, UpperDate);
            // Points are one grain finer than the selected period; see GetStatsItemPeriodType.
            var itemPeriod = GetStatsItemPeriodType();
            // Items sharing a grouping key become one FiscalStatisticItem, aggregated with
            // SelectedAggregationType and dated at the key. GroupBy keeps the order in which keys
            // first appear in the service result.
            _fiscalStatisticViewModels = fiscalStatisticAllItems
                .GroupBy(x => GetStatsItemDateToGroup(itemPeriod, x.SessionStartDate))
                .Select(x => new FiscalStatisticItem(x.Cast<IGeneralFiscalStatistic>().ToList(), itemPeriod, SelectedAggregationType) { Date = x.Key }).ToList();
            // Labels, total and chart values all come from the same list, so label i matches point
            // i.
            FillLabels();
            FillTotal();
            FillChartValues();

            _progress.HideLoadingIndicator();
        }

        private async Task LoadDailyStats()
        {
            // The grid begins on the first day of the selected month in the selected year, passed
            // through StartOfWeek(DayOfWeek.Monday). It spans 42 consecutive days, six full weeks,
            // so it includes days from neighbouring months.
            var from = new DateTime(SelectedYear.Year, SelectedMonth.Month, 1);
            from = from.StartOfWeek(DayOfWeek.Monday);
            var to = from.AddDays(41);

            var fiscalStatisticAllItems = await _service.GetFiscalStatistic(from, to);

            var dailyStats = new List<FiscalStatisticItem>();
            // Adds one entry per day, including days with no sessions, each summing that day's
            // items by calendar date; the inclusive bound gives 42 entries.
            for (var dt = from; dt <= to; dt = dt.AddDays(1))
            {
                var dayStat = fiscalStatisticAllItems.Where(x => x.SessionStartDate.Date == dt.Date).ToArray();
                dailyStats.Add(new FiscalStatisticItem(dayStat, FiscalStatisticPeriodType.Day, FiscalStatisticAggregationType.Sum) { Date = dt.Date });
            }

            DailyStatsList = new WpfObservableRangeCollection<FiscalStatisticItem>(dailyStats);
            // Clears the selection, because the previous item is not in the new list.
            SelectedDailyStats = null;
        }

        private DateTime GetStatsItemDateToGroup(FiscalStatisticPeriodType itemPeriodType, DateTime rawItemDate)
        {
            // Any other period value returns the timestamp unchanged, so each distinct timestamp
            // forms its own group.
            switch (itemPeriodType)
            {
                case FiscalStatisticPeriodType.Day:
                    return rawItemDate.Date;
                case FiscalStatisticPeriodType.Week:
                    var start = rawItemDate.StartOfWeek(DayOfWeek.Monday);
                    return start;
                case FiscalStatisticPeriodType.Month:
                    return rawItemDate.StartOfMonth();
            }

            return rawItemDate;
        }

        private FiscalStatisticPeriodType GetStatsItemPeriodType()
        {
            // Takes the enum value numerically one below StatsPeriod, so the enum's numeric order
            // decides the point grain for each selected period.
            return StatsPeriod - 1;
        }

        private void InitChartSeries()
        {
            // Needs Application.Current.MainWindow and the named brush and template resources;
            // FindResource throws when a key cannot be found.
            ChartSeries = new SeriesCollection();

            // Only Y is mapped, taken from CostPointValue of each FiscalStatisticItem.
            _mainSeries = new LineSeries
            {
                Configuration = new CartesianMapper<FiscalStatisticItem>()
                    .Y(point => point.CostPointValue),
                PointGeometry = DefaultGeometries.Circle,
                PointGeometrySize = 30,
                Fill = (Brush)Application.Current.MainWindow.FindResource("FiscalStatsFillBrush"),
                Stroke = (Brush)Application.Current.MainWindow.FindResource("FiscalStatsStrokeBrush"),
                PointForeground = (Brush)Application.Current.MainWindow.FindResource("FiscalStatsStrokeBrush"),
                Foreground = (Brush)Application.Current.MainWindow.FindResource("TooltipForegroundBrush"),
                LineSmoothness = 3,
                FontSize = 16,
                DataLabels = true,
                DataLabelsTemplate = (System.Windows.DataTemplate)Application.Current.MainWindow.FindResource("ChartLabelCurrencyTemplate")
            };

            ChartSeries.Add(_mainSeries);
        }

        private void FillChartValues()
        {
            _mainSeries.Values = new ChartValues<FiscalStatisticItem>(_fiscalStatisticViewModels);
        }

        private void FillLabels()
        {
            var labelDates = _fiscalStatisticViewModels.Select(c => c.Date).ToArray();
            var labels = new List<string>();

            // Uses the same grain as LoadPeriodStats, so each label describes its point.
            var itemPeriod = GetStatsItemPeriodType();
            foreach (var date in labelDates)
            {
                labels.Add(GetDateLabel(itemPeriod, date));
            }

            Labels = labels.ToArray();
        }

        private string GetDateLabel(FiscalStatisticPeriodType itemPeriodType, DateTime date)
        {
            // Standard format M gives month and day, and Y gives month and year, both in the
            // current UI language. Week labels combine the month name, the localized week word and
            // the week number within that month.
            switch (itemPeriodType)
            {
                case FiscalStatisticPeriodType.Day:
                    return date.ToString("M", LanguageManager.Instance.CurrentLanguage);
                case FiscalStatisticPeriodType.Week:
                    return $"{date.ToString("MMMM", LanguageManager.Instance.CurrentLanguage)}, {LocalizationHelper.GetTitleByKey("FiscalStats.Week")} {date.WeekNumberOfMonth()}";
                case FiscalStatisticPeriodType.Month:
                    return date.ToString("Y", LanguageManager.Instance.CurrentLanguage);
            }

            return "n/a";
        }

        private void FillTotal()
        {
            // Sums all points into one item tagged with the selected period rather than the point
            // grain.
            TotalStats = new FiscalStatisticItem(_fiscalStatisticViewModels.Cast<IGeneralFiscalStatistic>().ToList(), StatsPeriod, FiscalStatisticAggregationType.Sum);
        }

        private async void SetStatsPeriod(object param)
        {
            // Unboxing requires the command parameter to be a FiscalStatisticPeriodType; other
            // types throw InvalidCastException.
            var newPeriod = (FiscalStatisticPeriodType)param;
            var oldPeriod = StatsPeriod;
            StatsPeriod = newPeriod;

            var selectedPeriodDays = GetSelectedPeriodDays();

            // A period longer than the whole span resets the window to the full range; for
            // example, choosing a year with 200 available days gives 0 to 200.
            if (selectedPeriodDays > MaxAvailableDays)
            {
                _lowerDaysValue = 0;
                _upperDaysValue = MaxAvailableDays;
                OnPropertyChanged(nameof(LowerDaysValue));
                OnPropertyChanged(nameof(LowerDateDisplayText));
                OnPropertyChanged(nameof(UpperDaysValue));
                OnPropertyChanged(nameof(UpperDateDisplayText));
            }

            // A move to a longer period (larger enum value) pulls the lower end back from the
            // upper end if the lower end has room, and otherwise pushes the upper end forward.
            // From Week to Month with upper 100, a lower of 93 gives 93 - 30 > 0, so lower becomes
            // 70. A lower of 10 gives a negative result, so upper becomes 40 before capping.
            if (StatsPeriod > oldPeriod)
            {
                //Detect next period
                if (LowerDaysValue - selectedPeriodDays > 0)
                {
                    SetLowerDate();
                }
                else
                {
                    SetUpperDate();
                }
            }
            else
            {
                // A same or shorter period keeps the upper end and recomputes the lower end.
                SetLowerDate();
            }


            await LoadPeriodStats();
        }

        protected override void HandleLocalizationChanged()
        {
            // Label text uses the current language's formats, so only the labels are rebuilt;
            // points and totals stay the same.
            FillLabels();
        }

        private void SetUpperDate()
        {
            var selectedPeriodDays = GetSelectedPeriodDays();
            // Writes the backing field and raises the notifications by hand. With a week period,
            // lower 95 and 100 available days, 102 passes the latest date, so the upper end is
            // capped at 100 and the window shrinks to 5 days.
            _upperDaysValue = LowerDaysValue + selectedPeriodDays;

            if (UpperDate > _maxAvailableStatisticDate)
            {
                _upperDaysValue = MaxAvailableDays;
            }

            OnPropertyChanged(nameof(UpperDaysValue));
            OnPropertyChanged(nameof(UpperDateDisplayText));
        }

        private void SetLowerDate()
        {
            var selectedPeriodDays = GetSelectedPeriodDays();
            // Mirror of SetUpperDate: with a month period and upper 20 the result is -10, which
            // lies before the earliest date, so the lower end becomes 0.
            _lowerDaysValue = UpperDaysValue - selectedPeriodDays;

            if (LowerDate < _minAvailableStatisticDate)
            {
                _lowerDaysValue = 0;
            }

            OnPropertyChanged(nameof(LowerDaysValue));
            OnPropertyChanged(nameof(LowerDateDisplayText));
        }

        private int GetSelectedPeriodDays()
        {
            // Fixed approximations of each period; any value other than Week or Month is treated
            // as a year.
            switch (StatsPeriod)
            {
                case FiscalStatisticPeriodType.Week:
                    return 7;
                case FiscalStatisticPeriodType.Month:
                    return 30;
                case FiscalStatisticPeriodType.Year:
                default:
                    return 365;
            }
        }
    }
}
