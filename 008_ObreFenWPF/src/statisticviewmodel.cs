/*
 * Hosts a statistics screen with a history tab and a fiscal tab. Each navigation fetches the
 * available date range under a loading indicator. It then creates the two child view models on
 * first visit and re-initialises both with that range, raising property changes so bindings
 * refresh.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using ObreFen.Common;
using ObreFen.Service;
using ObreFen.WPF.Common;

namespace ObreFen.WPF
{
    public class StatisticViewModel : NavigationViewModel
    {
        readonly IObreFenService _service;

        public GameHistoryViewModel HistoryViewModel { get; private set; }
        public FiscalStatisticViewModel FiscalStatsViewModel { get; private set; }

        /// <summary>
        /// Set by InitStatDates and passed to both children; unset until the first navigation loads
        /// them.
        /// </summary>
        private DateTime _minAvailableStatisticDate;

        private DateTime _maxAvailableStatisticDate;

        public StatisticViewModel(NavigationController navigationController,
            IObreFenService service) : base(navigationController)
        {
            _service = service;

            this.SwitchTabsCommand = new RelayCommand(_ => { this.SwitchTabs(); }, null);
        }

        private bool _historyTabSelected = true;
        public bool HistoryTabSelected
        {
            get { return _historyTabSelected; }
            set { SetField(ref _historyTabSelected, value, "HistoryTabSelected"); }
        }

        public RelayCommand SwitchTabsCommand { get; set; } 

        public override async void Navigated(INavigationArguments navigationArgs)
        {
            // Dates must be loaded before the children are initialised, since both read these
            // fields.
            await InitStatDates();

            if (this.HistoryViewModel == null)
            {
                this.HistoryViewModel = new GameHistoryViewModel(_navigationController, _service);
            }
            await this.HistoryViewModel.InitStats(_minAvailableStatisticDate, _maxAvailableStatisticDate);
            // Needed because the property's private setter raises no change notification.
            OnPropertyChanged("HistoryViewModel");

            if (this.FiscalStatsViewModel == null)
            {
                this.FiscalStatsViewModel = new FiscalStatisticViewModel(_service);
            }
            await this.FiscalStatsViewModel.InitStats(_minAvailableStatisticDate, _maxAvailableStatisticDate);
            OnPropertyChanged("FiscalStatsViewModel");
        }

        public async Task InitStatDates()
        {
            ModalController.Instance.ShowLoadingIndicator();
            try
            {
                var dates = await this._service.GetGameStatisticDatesRange();
                _minAvailableStatisticDate = dates.Item1;
                // The upper bound is moved one day later, so a range ending on day D is handed on
                // as ending at D+1.
                _maxAvailableStatisticDate = dates.Item2.AddDays(1);
            }
            finally
            {
                // Runs even when the service call throws, so the indicator does not stay shown.
                ModalController.Instance.HideLoadingIndicator();
            }
        }


        public override void NavigatedFrom()
        {
            
        }

        private void SwitchTabs()
        {
            HistoryTabSelected = !HistoryTabSelected;
        }
    }
}
