/*
 * Presents the connected devices from which offline game statistics can be read, lets the user
 * move devices into a selected list, reads their stored statistics in parallel and builds a
 * combined game result from them. A dictionary keyed by MAC address mirrors the visible device
 * list so that service events and the periodic cleanup timer can find models quickly. Both are
 * guarded by a shared lock, and changes to the bound collections are pushed onto the UI thread.
 * Navigated subscribes to the service's device events and NavigatedFrom unsubscribes them, so the
 * two calls must come in pairs.
 */
using System.Net.NetworkInformation;
using ObreFen.Common;
using ObreFen.Common.Extensions;
using ObreFen.Service;
using ObreFen.WPF.Common;
using ObreFen.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;

namespace ObreFen.WPF;

public class OfflineStatisticViewModel : NavigationViewModel
{
    #region Constants

    /// <summary>
    /// Period of the timer that prunes disconnected devices.
    /// </summary>
    private const double DEVICELIST_UPDATE_INTERVAL_MS = 5000;
    /// <summary>
    /// How long a device must stay Disconnected before the timer removes it. With a 5 s tick it
    /// goes 10 to 15 s after the state change.
    /// </summary>
    private const double DEVICELIST_REMOVE_INTERVAL_MS = 10000;
    /// <summary>
    /// Upper bound on reads that are InProgress at once; ReadOfflineStatistic waits while this many
    /// are running.
    /// </summary>
    private const int PARALLEL_EXECUTIONS_COUNT = 3;

    #endregion

    #region Private members

    private readonly IObreFenService _service;

    /// <summary>
    /// Replaced with a fresh source at the start of every read run, so a cancelled run does not
    /// block the next one.
    /// </summary>
    private CancellationTokenSource _cancellationSource = new CancellationTokenSource();

    /// <summary>
    /// Guards _deviceListById and the steps that change it together with DeviceList, across service
    /// event threads, the timer thread and the refresh task.
    /// </summary>
    private object _listLock = new object();

    /// <summary>
    /// Lookup of the models in DeviceList by MAC address, used to detect already known devices in
    /// OnServerDeviceRegistered.
    /// </summary>
    private Dictionary<PhysicalAddress, DeviceViewModel> _deviceListById = new Dictionary<PhysicalAddress, DeviceViewModel>();

    private WpfObservableRangeCollection<DeviceViewModel> _deviceList = new WpfObservableRangeCollection<DeviceViewModel>(true);

    /// <summary>
    /// True from the start of a read run until a finishing read finds no Queued or InProgress item
    /// left; it hides the read button and disables import and unallocate.
    /// </summary>
    private bool _isReadingStatsInProgress;

    private WpfObservableRangeCollection<DeviceViewModel> _selectedDeviceList = new WpfObservableRangeCollection<DeviceViewModel>(true);

    private System.Timers.Timer _deviceListUpdateTimer;

    private DeviceViewModel _selectedDevice;

    #endregion

    #region Public members

    #region Commands

    public RelayCommand ReadStatsCommand { get; set; }

    public RelayCommand StopReadingStatsCommand { get; set; }

    public RelayCommand ImportStatsCommand { get; set; }

    public RelayCommand RefreshDeviceListCommand { get; set; }

    public RelayCommand DeviceListClickCommand { get; set; }

    public RelayCommand CheckUncheckAllDevicesCommand { get; set; }

    public RelayCommand UnallocateCommand { get; set; }

    #endregion

    public WpfObservableRangeCollection<DeviceViewModel> DeviceList
    {
        get => _deviceList;
        set => SetField(ref _deviceList, value);
    }

    public WpfObservableRangeCollection<DeviceViewModel> SelectedDeviceList
    {
        get => _selectedDeviceList;
        set => SetField(ref _selectedDeviceList, value);
    }

    public DeviceViewModel SelectedDevice
    {
        get => _selectedDevice;
        set
        {
            // Raises change notifications for both names, so SelectedDeviceVisibility is
            // re-evaluated along with the selection.
            SetField(ref _selectedDevice, value, "SelectedDevice", "SelectedDeviceVisibility");

            // A Bluetooth device with no Wi-Fi SSID yet is initialised through the modal
            // controller when it is selected.
            if (_selectedDevice is { IsBluetooth: true } && string.IsNullOrEmpty(_selectedDevice.WifiSsid))
            {
                _selectedDevice.InitBleDevice(ModalController.Instance);
            }
        }
    }

    private WpfObservableRangeCollection<ParametersGroupViewModel> _eventPointsParameters;
    public WpfObservableRangeCollection<ParametersGroupViewModel> EventPointsParameters
    {
        get => _eventPointsParameters;
        private set => SetField(ref _eventPointsParameters, value);
    }

    public Visibility SelectedDeviceVisibility => SelectedDevice != null ? Visibility.Visible : Visibility.Hidden;

    /// <summary>
    /// Import needs at least one selected device whose read succeeded and produced data, and no
    /// read run in progress.
    /// </summary>
    public bool IsImportButtonEnabled => !_isReadingStatsInProgress && SelectedDeviceList.Any(x => x.LocalStatisticModel.State == ObjectBatchProcessingState.Success && x.LocalStatisticModel.StatisticData != null);

    /// <summary>
    /// Reading is blocked while any selected device is still InProgress, even after a stop request.
    /// </summary>
    public bool IsReadButtonEnabled => SelectedDeviceList.Count > 0 && !SelectedDeviceList.Any(x => x.LocalStatisticModel.State == ObjectBatchProcessingState.InProgress);

    public bool IsReadButtonVisible => !_isReadingStatsInProgress;

    #endregion

    #region Constructors

    /// <summary>
    /// Leaves the service, commands and timer unset, so navigation and commands cannot be used on
    /// an instance built this way.
    /// </summary>
    public OfflineStatisticViewModel()
        : base(null)
    {

    }

    public OfflineStatisticViewModel(NavigationController navigationController, IObreFenService server)
        : base(navigationController)
    {
        _service = server;

        ReadStatsCommand = new RelayCommand(ReadOfflineStatistic);

        RefreshDeviceListCommand = new RelayCommand(x =>
        {
            RefreshDeviceList(true);
        });

        StopReadingStatsCommand = new RelayCommand(StopReadingOfflineStatistic);

        // Exceptions from the import are caught here, and the loading indicator that
        // ImportOfflineStatistic showed is hidden before the error is displayed. The command can
        // execute only after LoadEventPointsParams has filled EventPointsParameters.
        ImportStatsCommand = new RelayCommand(async x =>
        {
            try
            {
                await ImportOfflineStatistic();
            }
            catch (Exception ex)
            {
                ModalController.Instance.HideLoadingIndicator();
                ModalController.Instance.ShowOkMessage(LocalizationHelper.ErrorTitle, ex.Message);
            }
        }, c => EventPointsParameters != null && EventPointsParameters.Any());

        // The timer raises Elapsed on a thread-pool thread, not the UI thread.
        _deviceListUpdateTimer = new System.Timers.Timer(DEVICELIST_UPDATE_INTERVAL_MS);
        _deviceListUpdateTimer.Elapsed += OnDeviceListUpdateTimerElapsed;
        _deviceListUpdateTimer.Start();

        // Weak subscription, so the language manager does not keep this view model alive.
        LocalizationChangedWeakEventManager.AddHandler(LanguageManager.Instance, HandleLocalizationChanged);

        CheckUncheckAllDevicesCommand = new RelayCommand(o => CheckUncheckAllDevices(o));

        UnallocateCommand = new RelayCommand(o => UnallocateDevices(), c => SelectedDeviceList.Count > 0 && !_isReadingStatsInProgress);

        // Keeps the per-device state subscriptions in step with the selected list.
        SelectedDeviceList.CollectionChanged += OnSelectedDeviceListChanged;
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Hooks the statistic model of each added device and unhooks each removed one, so state
    /// changes of selected devices refresh the button properties.
    /// </summary>
    private void OnSelectedDeviceListChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        OnPropertyChanged(nameof(IsReadButtonEnabled));

        // Подписываемся на новые элементы
        if (e.NewItems != null)
        {
            foreach (var item in e.NewItems.Cast<DeviceViewModel>().ToList())
            {
                item.LocalStatisticModel.PropertyChanged += OnDeviceStateChanged;
            }
        }

        // Отписываемся от старых элементов
        if (e.OldItems != null)
        {
            foreach (var oldItem in e.OldItems.Cast<DeviceViewModel>().ToList())
            {
                oldItem.LocalStatisticModel.PropertyChanged -= OnDeviceStateChanged;
            }
        }
    }

      
        /// <summary>
        /// Only changes to State matter, because all three button properties depend on the
        /// statistic state.
        /// </summary>
        private void OnDeviceStateChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DeviceViewModel.LocalStatisticModel.State))
            {
                OnPropertyChanged(nameof(IsReadButtonEnabled));
                OnPropertyChanged(nameof(IsReadButtonVisible));
                OnPropertyChanged(nameof(IsImportButtonEnabled));
            }
        }

        /// <summary>
        /// Selects every device unless all are already selected, in which case it clears them all.
        /// For example, 3 of 5 selected sets all 5; 5 of 5 clears all 5. An empty list takes the
        /// clearing branch and changes nothing.
        /// </summary>
        private void CheckUncheckAllDevices(object o)
        {
            var list = DeviceList.ToList();
            var count = list.Count(d => d.IsSelected);
            if (count < list.Count)
            {
                list.ForEach(d => d.IsSelected = true);
            }
            else
            {
                list.ForEach(d => d.IsSelected = false);

            }
        }

        /// <summary>
        /// Clearing the parameters first defeats the early return in LoadEventPointsParams, so the
        /// point parameters are reloaded for the new language.
        /// </summary>
        protected void HandleLocalizationChanged(object source, LocalizationEventArgs eventArgs)
        {
            EventPointsParameters = null;
            LoadEventPointsParams();
        }

        /// <summary>
        /// Subscribes to device events before the first refresh, so devices registered while the
        /// list is loading still arrive through OnServerDeviceRegistered.
        /// </summary>
        public override void Navigated(INavigationArguments navigationArguments)
        {
            _service.DeviceRegistered += OnServerDeviceRegistered;
            _service.DeviceRemoved += OnServerDeviceRemoved;

            LoadEventPointsParams();

            RefreshDeviceList();
        }

        /// <summary>
        /// With reset, disposes and clears the current models first. The fetch runs on a background
        /// task that replaces both the dictionary and DeviceList wholesale.
        /// </summary>
        private void RefreshDeviceList(bool reset = false)
        {
            if (reset)
            {
                CleanDevicesLists();
            }

            var t = Task.Run(() =>
            {
                // Devices already in the selected list are left out so they do not appear in both
                // lists.
                var selectedIds = SelectedDeviceList.Select(x => x.DeviceUniqueId).ToList();

                // Field devices are excluded unless they are also of the Colibri type; other
                // device types pass.
                var devices = GetDeviceList().OfType<IPlayableDeviceContract>().Where(d => (!d.Type.IsOfPhysicalType(DeviceType.FieldDevice) || d.Type.IsOfPhysicalType(DeviceType.Colibri)) && !selectedIds.Contains(d.MacAddress))
                    .Select(x => new DeviceViewModel(x, ParametersSourceType.Local, _service, _navigationController)).ToList();

                lock (_listLock)
                {
                    _deviceListById = devices.ToDictionary(k => k.DeviceUniqueId);
                }

                SyncNotifyExtension.InvokeInUIThread(() =>
                {
                    // The bound collection is swapped on the UI thread, and the DeviceList setter
                    // raises the change notification.
                    DeviceList = new WpfObservableRangeCollection<DeviceViewModel>(devices, true);
                }, DispatcherPriority.Normal, false);
            });
        }

        /// <summary>
        /// Blocks the calling thread until the service returns; running the call inside Task.Run
        /// keeps its continuation off the caller's context.
        /// </summary>
        private IDeviceContract[] GetDeviceList()
        {
            return Task.Run(async () =>
            {
                return await _service.GetConnectedDevices();
            }).Result;
        }

        /// <summary>
        /// Stops any read run and empties both lists, so the next Navigated starts from a fresh
        /// device list.
        /// </summary>
        public override void NavigatedFrom()
        {
            _service.DeviceRegistered -= OnServerDeviceRegistered;
            _service.DeviceRemoved -= OnServerDeviceRemoved;

            if (_isReadingStatsInProgress)
            {
                StopReadingOfflineStatistic(null);
            }

            SelectedDeviceList.Clear();

            CleanDevicesLists();
        }

        /// <summary>
        /// Обработчик события, срабатывающего в случае обнаружения устройства шлюзом.
        /// </summary>
        /// <param name="device"></param>
        private void OnServerDeviceRegistered(IDeviceContract device)
        {
            // Bluetooth devices are never added through this event.
            if (device.ConnectionType == DeviceConnectionType.Bluetooth)
            {
                return;
            }

            lock (_listLock)
            {
                // A device already known by MAC only has its slot values refreshed, so no
                // duplicate model is created.
                if (_deviceListById.ContainsKey(device.MacAddress))
                {
                    _deviceListById[device.MacAddress].RefreshSlotValues();
                    return;
                }

                // Skips devices that are already selected, and field devices that are not Colibri,
                // matching the filter in RefreshDeviceList.
                if (SelectedDeviceList.Any(x => x.DeviceUniqueId.Equals(device.MacAddress)) ||
                    (device is IPlayableDeviceContract playable && playable.Type.IsOfPhysicalType(DeviceType.FieldDevice) && !playable.Type.IsOfPhysicalType(DeviceType.Colibri)))
                {
                    return;
                }

                DeviceViewModel model = new DeviceViewModel(device, ParametersSourceType.Local, _service, _navigationController);
                _deviceListById.Add(device.MacAddress, model);

                SyncNotifyExtension.InvokeInUIThread(() =>
                {
                    DeviceList.Add(model);

                }, DispatcherPriority.Normal, false);
            }
        }

        /// <summary>
        /// Обработчик события, срабатывающего в случае, если устройство было удалено шлюзом.
        /// </summary>
        /// <param name="device"></param>
        private void OnServerDeviceRemoved(IDeviceContract device)
        {
            // A model is removed only when version, connection type and MAC all match. It is
            // dropped from the dictionary and the visible list, and then disposed.
            lock (_listLock)
            {
                var model = DeviceList.FirstOrDefault(x => x.Version == device.Version &&
                                 x.ConnectionType == device.ConnectionType &&
                                 x.DeviceUniqueId.Equals(device.MacAddress));
                if (model == null)
                {
                    return;
                }

                _deviceListById.Remove(model.DeviceUniqueId);
                SyncNotifyExtension.InvokeInUIThread(() =>
                {
                    DeviceList.Remove(model);

                }, DispatcherPriority.Normal, false);

                model.Dispose();
            }
        }

        /// <summary>
        /// Disposes every model known to the dictionary, then empties both the visible list and the
        /// dictionary under the lock.
        /// </summary>
        private void CleanDevicesLists()
        {
            lock (_listLock)
            {
                foreach (var d in _deviceListById.Values.ToList())
                {
                    d.Dispose();
                }
                DeviceList.Clear();
                _deviceListById.Clear();
            }
        }

        /// <summary>
        /// Runs every 5 s. It works on a snapshot of DeviceList and returns early when nothing has
        /// been disconnected longer than the removal interval.
        /// </summary>
        private void OnDeviceListUpdateTimerElapsed(object sender, ElapsedEventArgs e)
        {
            var deviceList = DeviceList.ToList();
            if (!deviceList.Any())
            {
                return;
            }

            // Example: a device that went Disconnected 12 s ago qualifies (12000 > 10000); one
            // that did so 8 s ago waits for a later tick.
            var disconnectedDevices = deviceList.Where(x => x.DeviceState == DeviceStateEnum.Disconnected && (DateTime.Now - x.LastStateChangedTime).TotalMilliseconds > DEVICELIST_REMOVE_INTERVAL_MS)
                                                .ToList();
            if (!disconnectedDevices.Any())
            {
                return;
            }

            lock (_listLock)
            {
                SyncNotifyExtension.InvokeInUIThread(() =>
                {
                    foreach (var device in disconnectedDevices)
                    {
                        // The currently selected device is kept even when disconnected, so the
                        // detail view does not lose its model.
                        if (!device.DeviceUniqueId.Equals(SelectedDevice?.DeviceUniqueId))
                        {
                            _deviceListById.Remove(device.DeviceUniqueId);
                            DeviceList.Remove(device);
                        }
                    }
                }, DispatcherPriority.Normal, false);
            }
        }

        #endregion

        #region Private methods  

        /// <summary>
        /// Loads only once, until HandleLocalizationChanged clears the parameters. It builds a
        /// single group with the five allowed point parameters from the last scenario in the
        /// current language.
        /// </summary>
        private async void LoadEventPointsParams()
        {
            if (EventPointsParameters != null && EventPointsParameters.Any())
                return;

            ParametersGroupViewModel res = new ParametersGroupViewModel("", DeviceType.Undefined);
            var allowedPoints = new[] { ParameterIdentification.DeathPoints, ParameterIdentification.FragPoints, ParameterIdentification.HitPoints, ParameterIdentification.KillTeammatePoints, ParameterIdentification.RevivePoints };

            var scenario = await _service.GetLastOrDefaultScenario(LanguageManager.Instance.CurrentLanguage.Name);

            foreach (var parameter in scenario.Parameters.ToList())
            {
                if (allowedPoints.Contains(parameter.ParameterIdentification))
                {
                    // Parameters are mapped with protocol V11_1; those the mapper returns as null
                    // are skipped.
                    var vm = ParametersMapper.Map(parameter, ProtocolVersion.V11_1);
                    if (vm != null)
                    {
                        res.AddParameter(vm);
                    }
                }
            }

            EventPointsParameters = new WpfObservableRangeCollection<ParametersGroupViewModel>(true);
            EventPointsParameters.Add(res);
            // Makes WPF re-query CanExecute, so ImportStatsCommand becomes enabled once the
            // parameters exist.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Запуск чтения оффлайн-статистики.
        /// </summary>
        /// <param name="obj"></param>
        private void ReadOfflineStatistic(object obj)
        {
            // Ignored while a run is active or when nothing is selected.
            if (_isReadingStatsInProgress)
            {
                return;
            }

            if (!SelectedDeviceList.Any())
            {
                return;
            }

            _isReadingStatsInProgress = true;

            OnPropertyChanged(nameof(IsReadButtonVisible));
            OnPropertyChanged(nameof(IsReadButtonEnabled));

            _cancellationSource = new CancellationTokenSource();

            // Every selected device is reset and then marked Queued before any read starts, so the
            // state checks below count the whole batch.
            SelectedDeviceList.ForEach(i => i.LocalStatisticModel.Reset());

            SelectedDeviceList.ForEach(i => i.LocalStatisticModel.SetQueuedState());

            var t = Task.Run(() =>
            {
                foreach (var item in SelectedDeviceList)
                {
                    // Throttle: polls once a second until fewer than PARALLEL_EXECUTIONS_COUNT
                    // items are InProgress. With a limit of 3, a fourth read starts only after one
                    // of the first three leaves InProgress.
                    while (SelectedDeviceList.Count(i => i.LocalStatisticModel.State == ObjectBatchProcessingState.InProgress) >= PARALLEL_EXECUTIONS_COUNT)
                    {
                        Thread.Sleep(1000);
                    }

                    // Checked before each launch, so after a stop no further queued device is
                    // started; reads already launched get the token.
                    if (_cancellationSource.IsCancellationRequested)
                    {
                        return;
                    }

                    _ = Task.Run(async () =>
                    {
                        await item.GetLocalGameStatistic(_cancellationSource.Token);

                        // Each finished read recomputes the run flag, so the last read to finish
                        // clears it and the buttons update.
                        _isReadingStatsInProgress = SelectedDeviceList.Any(x => x.LocalStatisticModel.State == ObjectBatchProcessingState.Queued || x.LocalStatisticModel.State == ObjectBatchProcessingState.InProgress);

                        OnPropertyChanged(nameof(IsReadButtonVisible));
                        OnPropertyChanged(nameof(IsReadButtonEnabled));
                        OnPropertyChanged(nameof(IsImportButtonEnabled));
                    });

                    // Spaces out successive launches by 200 ms.
                    Thread.Sleep(200);
                }
            });
        }

        /// <summary>
        /// Импорт оффлайн-статистики.
        /// </summary>
        /// <returns></returns>
        private async Task ImportOfflineStatistic()
        {
            // Sends only the successful statistics, with the event point table, to the service. On
            // success it opens the results page; otherwise it shows the service message.
            if (!SelectedDeviceList.Any())
            {
                return;
            }

            ModalController.Instance.ShowLoadingIndicator();

            var statsResults = SelectedDeviceList.Where(x => x.LocalStatisticModel.State == ObjectBatchProcessingState.Success && x.LocalStatisticModel.StatisticData != null)
                .Select(x => x.LocalStatisticModel.StatisticData)
                .ToArray();

            var eventPoints = GetEventPoints();

            var res = await _service.BuildOfflineGamesStatistic(statsResults, eventPoints);
            ModalController.Instance.HideLoadingIndicator();

            if (res.Ok)
            {
                // A successful result is expected to be an ObjectResult whose content is the game
                // statistic contract.
                var contract = ((res as ObjectResult).Content as IGameStatisticDataContract);
                _navigationController.NavigateGameStatsResults(new GameStatsResultsNavigationArguments(new GameStatisticViewModel(contract), true));
            }
            else
            {
                ModalController.Instance.ShowOkMessage(LocalizationHelper.ErrorTitle, res.Message);
            }
        }

        /// <summary>
        /// Остановка выполнения задачи "Прочитать оффлайн-статистику".
        /// </summary>
        /// <param name="obj"></param>
        private void StopReadingOfflineStatistic(object obj)
        {
            // Cancels the token and marks every Queued or InProgress item Stopped.
            // _isReadingStatsInProgress is not cleared here; it is recomputed when a running read
            // completes.
            if (_isReadingStatsInProgress)
            {
                _cancellationSource.Cancel();
                SelectedDeviceList.Where(i => i.LocalStatisticModel.State == ObjectBatchProcessingState.Queued || i.LocalStatisticModel.State == ObjectBatchProcessingState.InProgress).ToList().ForEach(i => i.LocalStatisticModel.State = ObjectBatchProcessingState.Stopped);

                OnPropertyChanged(nameof(IsReadButtonVisible));
            }
        }

        /// <summary>
        /// Получение поинтов за событие.
        /// </summary>
        /// <returns></returns>
        private Dictionary<GameEventType, int> GetEventPoints()
        {
            // Uses the first parameter group only, so EventPointsParameters must already be
            // loaded. Each allowed point parameter is mapped to one GameEventType with its integer
            // value; other identifications are ignored. A repeated identification would make Add
            // throw.
            Dictionary<GameEventType, int> points = new Dictionary<GameEventType, int>();

            foreach (IParameterViewModelBase item in EventPointsParameters[0].Parameters)
            {
                switch (item.ParameterIdentification)
                {
                    case ParameterIdentification.DeathPoints:
                        points.Add(GameEventType.TargetHit, (item as IParameterContract<int>).Value);
                        break;
                    case ParameterIdentification.FragPoints:
                        points.Add(GameEventType.HitTarget, (item as IParameterContract<int>).Value);
                        break;
                    case ParameterIdentification.HitPoints:
                        points.Add(GameEventType.Penalty, (item as IParameterContract<int>).Value);
                        break;
                    case ParameterIdentification.KillTeammatePoints:
                        points.Add(GameEventType.PenaltyForTarget, (item as IParameterContract<int>).Value);
                        break;
                    case ParameterIdentification.RevivePoints:
                        points.Add(GameEventType.TargetRevived, (item as IParameterContract<int>).Value);
                        break;
                }
            }

            return points;
        }

        /// <summary>
        /// Переносит SelectedDeviceList в DeviceList.
        /// </summary>
        private void UnallocateDevices()
        {
            // Clears selection and resets statistics on every selected device, then moves them
            // back into DeviceList and empties the selected list.
            if (SelectedDeviceList == null || SelectedDeviceList.Count == 0)
            {
                return;
            }
            SelectedDeviceList.ForEach(d =>
            {
                d.IsSelected = false;
                d.LocalStatisticModel.Reset();
             });

            DeviceList.AddRange(SelectedDeviceList);
            SelectedDeviceList.Clear();
        }

    #endregion
}
