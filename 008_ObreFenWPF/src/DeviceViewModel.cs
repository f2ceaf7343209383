/*
 * Wraps one device object as a WPF view model. It builds slot view models from the device's slots
 * and mirrors device state, team, player id, parameters and state messages into bindable
 * properties. It also sends user actions to the service: parameter writes, firmware and sound
 * uploads, game presets, and pause, resume and reset. Device events arrive through the
 * DeviceUpdated subscription taken in the constructor, and the update type routes each one to a
 * handler that refreshes slots and raises property-change notifications. The slot dictionary and
 * the Weapons list are shared state that _slotsLock guards for snapshots and adds. Dispose
 * detaches the device, player and statistic handlers and disposes the slots.
 */
using System.Net.NetworkInformation;
using ObreFen.Ble;
using ObreFen.Common;
using ObreFen.Common.Extensions;
using ObreFen.Common.Interfaces;
using ObreFen.Service;
using ObreFen.WPF.Common;
using ObreFen.WPF.ViewModel;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace ObreFen.WPF
{
    /// <summary>
    /// Bindable wrapper around a single IDevice. It exposes drag-and-drop data through
    /// IDragDataItem and takes part in batch processing through IBatchItem, using
    /// LocalStatisticModel as its batch state holder.
    /// </summary>
    public class DeviceViewModel : BaseModalViewModel, IDragDataItem, IBatchItem
    {
        #region Consts

        private const int SOUNDS_DISK_SIZE = 8388480;

        /// <summary>
        /// Compared in OnDeviceParametersUpdate against each updated parameter id to decide whether
        /// the cached team colour must be re-read from the device.
        /// </summary>
        private const uint TEAM_COLOR_PARAMETER_ID = (uint)ParameterIdentification.TeamColor;
        /// <summary>
        /// The game team parameter also triggers a team colour refresh, so either of the two team
        /// parameters changing keeps TeamColor in step.
        /// </summary>
        private const uint TTC_TEAM_COLOR_PARAMETER_ID = (uint)ParameterIdentification.GamePlayerTeam;
        /// <summary>
        /// An update to this parameter makes OnDeviceParametersUpdate re-read PlayerId from the
        /// device.
        /// </summary>
        private const uint PLAYER_ID_PARAMETER_ID = (uint)ParameterIdentification.PlayerId;
        /// <summary>
        /// An update to this parameter raises DeviceName and refreshes the owning slot's public
        /// properties.
        /// </summary>
        private const uint DEVICE_NAME_PARAMETER_ID = (uint)ParameterIdentification.DeviceName;
        /// <summary>
        /// Raw numeric parameter id, matched in OnDeviceParametersUpdate; a match makes the
        /// affected slot raise its dynamic property notifications.
        /// </summary>
        private const uint MASTER_IDENTIFICATION_NUMBER_PARAMETER_ID = 83886081;

        #endregion

        #region private members

        private readonly IDevice _device;
        private readonly IObreFenService _service;
        private readonly NavigationController _navigationController;
        private readonly ParametersSourceType _deviceModelSourceType;
        private IPlayerAssignment _playerAssignment;
        private IDeviceStatisticProvider _deviceStatisticProvider;
        private readonly IGameStateController _gameStateController;
        /// <summary>
        /// Re-evaluated on every access and null for devices that do not implement
        /// IPlayableDeviceContract; IndexOfParam guards it with ?. and then returns 0.
        /// </summary>
        private IPlayableDeviceContract _playableDevice => _device as IPlayableDeviceContract;
        private readonly DeviceReadingLocalStatsViewModel _localStatisticModel;
        private StatisticReadingStateCallback _statisticReadingStateCallback;
        private bool _isAllocated;
        private ushort _playerId;
        private IPlayerDataContract _playerDataContract;
        private TeamValue? _teamColor;
        private IPlayerRoleDataContract _role;
        private WpfObservableRangeCollection<IPlayerRoleDataContract> _scenarioRoles;
        private FieldDeviceState _fieldState;
        private bool _isStatisticReadingFinished;
        private bool _isSelected;
        private WpfObservableRangeCollection<ParametersGroupViewModel> _parametersDisplay;
        private DeviceStateMessage _lastStateMessage;
        /// <summary>
        /// New messages are inserted at index 0 by AddDeviceStateMessage, so the collection is
        /// ordered newest first.
        /// </summary>
        private WpfObservableRangeCollection<DeviceStateMessage> _stateMessages = new WpfObservableRangeCollection<DeviceStateMessage>(true);
        private string _wifiSsid;
        private PhysicalSlotViewModel _selectedSlot;
        private BonusesViewModel _networkBonuses;
        private TournamentPlayerViewModel _tournamentPlayer;
        private string _appliedChangesMessage = "";
        /// <summary>
        /// Incremented on every AppliedChangesMessage assignment; the delayed clear compares
        /// against it so that only the most recent message is cleared.
        /// </summary>
        private int _appliedChangesMessageVersion;

        #endregion

        #region Commands
        public RelayCommand RestartDeviceCommand { get; set; }
        public RelayCommand PauseDeviceCommand { get; set; }
        public RelayCommand ResumeDeviceCommand { get; set; }
        public RelayCommand EditFieldDeviceCommand { get; set; }
        public RelayCommand StartReplaceDeviceCommand { get; set; }
        public RelayCommand ShowDeviceStateMessagesCommand { get; set; }
        public RelayCommand UnSelectPlayerCommand { get; set; }

        #endregion

        #region Public properties

        /// <summary>
        /// Starts at construction time and is reset to the current time in OnDeviceStateChanged
        /// whenever the device reports a state change.
        /// </summary>
        public DateTime LastStateChangedTime { get; private set; } = DateTime.Now;

        /// <summary>
        /// Weapon slot view models in the order AddSlot received them; FirstWeapon and SecondWeapon
        /// read positions 0 and 1, and FillModel replaces the list with a fresh one.
        /// </summary>
        public List<WeaponSlotViewModel> Weapons { get; private set; } = new List<WeaponSlotViewModel>();

        #region Data

        /// <summary>
        /// Indicates that device is added to the game
        /// </summary>
        public bool IsAllocated
        {
            get { return _isAllocated; }
            protected set
            {
                // SetGamePreset sets this to true and UnsetTeam sets it to false; IsDragDisabled
                // depends on it.
                SetField(ref _isAllocated, value, nameof(IsAllocated));
            }
        }

        /// <summary>
        /// Set to true with each new message and back to false by the delayed clear, so the UI can
        /// show the message only for a limited time.
        /// </summary>
        public bool AppliedChangesMessageChanged { get; private set; }

        public string AppliedChangesMessage
        {
            get
            {
                return _appliedChangesMessage;
            }

            set
            {
                // The flag is set before SetField runs, so the notification raised for
                // AppliedChangesMessageChanged already carries true.
                AppliedChangesMessageChanged = true;
                // Each assignment gets its own version number, captured by the clearing thread
                // started below.
                var version = Interlocked.Increment(ref _appliedChangesMessageVersion);
                SetField(ref _appliedChangesMessage, value,
                    nameof(AppliedChangesMessage), nameof(AppliedChangesMessageChanged));

                // The thread waits 5 seconds and then clears the message only if no newer
                // assignment happened. Example: a set at t=0 gets version 1 and a set at t=3 gets
                // version 2; the first thread wakes at t=5, sees 2≠1 and returns, and the second
                // clears the message at t=8.
                var timer = new Thread(() =>
                {
                    Thread.Sleep(5000);
                    if (version != Volatile.Read(ref _appliedChangesMessageVersion))
                        return;
                    // The clear writes the backing field directly and raises both notifications
                    // from this background thread rather than through SetField.
                    AppliedChangesMessageChanged = false;
                    OnPropertyChanged(nameof(AppliedChangesMessageChanged));
                    _appliedChangesMessage = "";
                    OnPropertyChanged(nameof(AppliedChangesMessage));
                });

                timer.Start();
            }
        }

        /// <summary>
        /// Device unique player id
        /// </summary>
        public ushort PlayerId
        {
            get { return _playerId; }
            protected set
            {
                SetField(ref _playerId, value, nameof(PlayerId));
            }
        }

        public string PlayerNickName => _playerAssignment?.PlayerNickName;

        public string PlayerName => _playerAssignment?.PlayerName;

        public string PlayerPhoneNumber => _playerAssignment?.PlayerPhoneNumber;

        /// <summary>
        /// Falls back to the shared default avatar when there is no assignment or the assignment
        /// has no image path.
        /// </summary>
        public string PlayerImagePath => _playerAssignment?.PlayerImagePath ?? PlayerAvatarHelper.Instance.DefaultAvatarPath;

        public IPlayerDataContract PlayerDataContract => _playerDataContract;

        public bool IsUnderServerControl
        {
            get
            {
                // Devices that are not playable report false, so they never count as under server
                // control.
                return (_device as IPlayableDeviceContract)?.IsUnderServerControl ?? false;
            }
        }

        public IResult GamePresetSetResult { get; private set; }

        public bool ReadyToStart
        {
            get
            {
                // Depends only on server control; GamePresetSetResult is not consulted, although
                // the SetGamePreset update raises this property after storing the result.
                return IsUnderServerControl;
            }
        }

        public TeamValue TeamColor
        {
            get
            {
                // A team that has never been set reads as default(TeamValue).
                return _teamColor ?? default(TeamValue);
            }
            protected set
            {
                SetField(ref _teamColor, value, nameof(TeamColor));
            }
        }

        public bool IsPlayerAlive
        {
            get
            {
                // Outside a network game the player is always reported alive; inside one the
                // statistics provider decides, and a missing provider also means alive.
                if (!IsInNetworkGame)
                    return true;
                return _deviceStatisticProvider?.IsPlayerAlive ?? true;
            }
        }

        /// <summary>
        /// Currently selected Player role
        /// </summary>
        public IPlayerRoleDataContract Role
        {
            get { return _role; }
            // Assignments go through SetRole, which substitutes the scenario default for null and
            // sends the role's parameters to the device when the role changes.
            set { SetRole(value); }
        }

        /// <summary>
        /// Currently selected game scenario player roles
        /// </summary>
        public WpfObservableRangeCollection<IPlayerRoleDataContract> ScenarioRoles
        {
            get
            {
                return _scenarioRoles;
            }

            set
            {
                SetField(ref _scenarioRoles, value, nameof(ScenarioRoles));
            }
        }

        public bool IsFieldDevice { get; }

        public FieldDeviceState FieldState
        {
            get
            {
                return _fieldState;
            }
            protected set
            {
                SetField(ref _fieldState, value, nameof(FieldState));
            }
        }

        public DeviceStatisticReadingStatus StatisticStatus
        {
            get
            {
                return _statisticStatus;
            }
            protected set
            {
                SetField(ref _statisticStatus, value, nameof(StatisticStatus));
                // Setting the status is the way to keep IsStatisticReadingFinished consistent; it
                // becomes true only for the Finished status.
                IsStatisticReadingFinished = value == DeviceStatisticReadingStatus.Finished;
            }
        }

        public bool IsStatisticReadingFinished
        {
            get
            {
                return _isStatisticReadingFinished;
            }
            set
            {
                SetField(ref _isStatisticReadingFinished, value, nameof(IsStatisticReadingFinished));
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                SetField(ref _isSelected, value, nameof(IsSelected));
            }
        }

        private DeviceStatisticReadingStatus _statisticStatus;

        public WpfObservableRangeCollection<ParametersGroupViewModel> ParametersDisplay
        {
            get { return _parametersDisplay; }
            // Also raises IsTTCTabVisible, because that value depends on whether the display
            // collection has items.
            private set { SetField(ref _parametersDisplay, value, nameof(ParametersDisplay), nameof(IsTTCTabVisible)); }
        }
        #endregion

        #region UI
        public DeviceType DeviceType => _device.Type;
        public SolidColorBrush DeviceEdgesBrush { get; }
        public SolidColorBrush InactiveDeviceEdgesBrush { get; }
        public SolidColorBrush HoverDeviceEdgesBrush { get; }

        public Visibility BluetoothIconVisibility
        {
            get
            {
                // The two icon properties are complementary: Bluetooth devices show only the
                // Bluetooth icon and every other connection shows the Wi-Fi icon; Hidden keeps the
                // layout space reserved.
                if (!IsBluetooth)
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
        }

        public Visibility WifiIconVisibility
        {
            get
            {
                if (!IsBluetooth)
                    return Visibility.Visible;
                return Visibility.Hidden;
            }
        }

        public Visibility SetDefaultParametersVisibility
        {
            get
            {
                // Visible only for a selected weapon slot; no selection or any other slot type
                // collapses the control.
                if (SelectedSlot?.SlotType == LogicalSlotType.Weapon)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public bool IsLegacy => Version == ProtocolVersion.V10;
        public bool IsBluetooth => ConnectionType == DeviceConnectionType.Bluetooth;

        public bool IsPlayableDevice => _device is IPlayableDeviceContract;

        /// <summary>
        /// IsAlpha is the same test as IsPlayableDevice; IsNewAlpha additionally requires protocol
        /// V11_15 or later.
        /// </summary>
        public bool IsAlpha => IsPlayableDevice;

        public bool IsNewAlpha => IsAlpha && Version >= ProtocolVersion.V11_15;

        /// <summary>
        /// Bluetooth devices never have a selected slot here, since FillModel builds no slots for
        /// them.
        /// </summary>
        public bool IsSlotSelected => ConnectionType != DeviceConnectionType.Bluetooth && SelectedSlot != null;

        public bool IsTTCTabVisible => _device.IsObrefenDevice() &&
                                       ParametersDisplay?.Any() == true;

        public bool HasMobilePlayerBinding => _playerAssignment != null && _playerAssignment.AssignedToMobilePlayer;


        public bool IsInLocalGame => DeviceState == DeviceStateEnum.Game && !IsUnderServerControl;

        public bool IsInNetworkGame => DeviceState == DeviceStateEnum.Game && IsUnderServerControl;

        public bool IsStateMessageVisible => Version >= ProtocolVersion.V11_15;

        /// <summary>
        /// Counts unviewed messages on each read; SetDeviceStateMessagesViewed marks them all
        /// viewed and raises this property.
        /// </summary>
        public bool HasUnreadStateMessages => StateMessages.Count(x => !x.Viewed) > 0;

        public bool HasStateMessages => StateMessages.Count > 0;

        public DeviceStateMessage LastStateMessage
        {
            get { return _lastStateMessage; }
            private set
            {
                // Setting the last message also raises the unread and has-messages flags and the
                // collection, since AddDeviceStateMessage sets it together with inserting into
                // StateMessages.
                SetField(ref _lastStateMessage, value, nameof(LastStateMessage),
                    nameof(HasUnreadStateMessages), nameof(HasStateMessages), nameof(StateMessages));
            }
        }

        public WpfObservableRangeCollection<DeviceStateMessage> StateMessages
        {
            get { return _stateMessages; }
            private set { SetField(ref _stateMessages, value, nameof(StateMessages)); }
        }

        public string ShortStateMessage
        {
            get
            {
                // While anything is unread, the text of the latest message is shown; otherwise a
                // count summary is shown, e.g. 0 unread of 3 gives "0/3 messages".
                if (HasUnreadStateMessages)
                    return LastStateMessage.Message;

                var total = StateMessages.Count;
                var unread = StateMessages.Count(x => !x.Viewed);
                return $"{unread}/{total} messages";
            }
        }


        #endregion

        #region WiFI Settings

        /// <summary>
        /// Device's WIFI network name
        /// </summary>
        public string WifiSsid
        {
            get { return _wifiSsid; }
            set { SetField(ref _wifiSsid, value, nameof(WifiSsid)); }
        }

        #endregion

        #region From IDevice


        public ILog DeviceLog => _device.DeviceLog;

        public DeviceConnectionType ConnectionType => _device.ConnectionType;

        public PhysicalAddress DeviceUniqueId => _device.MacAddress;

        public ProtocolVersion Version => _device.Version;

        #endregion

        #region slots

        public SlotViewModel Player { get; private set; }

        public PhysicalSlotViewModel Master { get; private set; }

        /// <summary>
        /// Prefers the first weapon position and falls back to the second when the first is empty
        /// or disconnected.
        /// </summary>
        public WeaponSlotViewModel OnlyWeapon => FirstWeapon ?? SecondWeapon;
        
        public WeaponSlotViewModel FirstWeapon
        {
            get
            {
                // A disconnected weapon at position 0 yields null instead of moving to the next
                // weapon. Example: Weapons=[A disconnected, B ready] gives FirstWeapon null,
                // SecondWeapon B and OnlyWeapon B.
                if (Weapons.Count > 0 && Weapons[0].SlotState == SlotState.Disconnected)
                    return null;
                return Weapons.Count > 0 ? Weapons[0] : null;
            }
        }

        public WeaponSlotViewModel SecondWeapon
        {
            get
            {
                if (Weapons.Count > 1 && Weapons[1].SlotState == SlotState.Disconnected)
                    return null;
                return Weapons.Count > 1 ? Weapons[1] : null;
            }
        }

        public bool HasWeapons
        {
            get
            {
                // Counts every connected weapon in the list, not just the first two positions.
                return Weapons.Count(x => x.SlotState != SlotState.Disconnected) > 0;
            }
        }

        public bool? IsOneWeaponAvailable
        {
            get
            {
                // Three-valued result: null when no weapon is connected, true for exactly one
                // connected weapon and false for two or more.
                if (HasWeapons)
                {
                    return Weapons.Count(x => x.SlotState != SlotState.Disconnected) == 1;
                }

                return null;
            }
        }

        /// <summary>
        /// True when neither of the first two weapon positions holds a connected weapon; the value
        /// is never null despite the nullable type.
        /// </summary>
        public bool? IsHeadOnlyAvailable => FirstWeapon == null && SecondWeapon == null;

        /// <summary>
        /// Devices without a master slot, such as Bluetooth devices that get no slots, report
        /// Ready.
        /// </summary>
        public SlotState State => Master?.SlotState ?? SlotState.Ready;

        public DeviceStateEnum DeviceState => _device.DeviceState;

        public bool DeviceConnectedToNetwork => DeviceState != DeviceStateEnum.None;

        public bool IsDragDisabled
        {
            get
            {
                // Only unallocated devices can be blocked: dragging is refused while such a device
                // is offline (state None) or running a local game; allocated devices stay
                // draggable.
                return !IsAllocated && (DeviceState == DeviceStateEnum.None || IsInLocalGame );
            }
        }

        public string DeviceName
        {
            get
            {
                // Bluetooth devices report their own name; all others take the name from the
                // master slot, which gives null when no master slot exists.
                if (IsBluetooth)
                {
                    return _device.DeviceName;
                }
                return Master?.DeviceName;
            }
        }
        public string Name => DeviceName;

        /// <summary>
        /// Enumerates the dictionary's values directly rather than the locked snapshot that
        /// GetSlots returns.
        /// </summary>
        public IEnumerable<SlotViewModel> Slots => _slots.Values;

        /// <summary>
        /// Head and vest slots are searched by master type first, then among additional device
        /// slots of the matching kind; see GetSensorSlotOfType.
        /// </summary>
        public SlotViewModel HeadSlot => GetSensorSlotOfType(MasterType.Head);

        public SlotViewModel VestSlot => GetSensorSlotOfType(MasterType.Vest);
        public PhysicalSlotViewModel SelectedSlot
        {
            get { return _selectedSlot; }
            set
            {
                // The dependent properties are raised first, then the parameter display is
                // rebuilt. Assigning null ends with Master selected, because
                // FillParametersForSelectedSlot substitutes it.
                SetField(ref _selectedSlot, value, nameof(SelectedSlot), nameof(IsSlotSelected), nameof(SetDefaultParametersVisibility));
                FillParametersForSelectedSlot();
                SelectedSlot?.NotifyPublicPropertiesChanged();
            }
        }

        /// <summary>
        /// Fixed at construction: field devices belong to FixedDevices and all other devices to
        /// MobileDevices.
        /// </summary>
        public DragDataGroupType DragDropGroup { get; }
        
        public bool VisibleInUnallocatedList
        {
            get
            {
                return _visibleInUnallocatedList;
            }
            set
            {
                SetField(ref _visibleInUnallocatedList, value, nameof(VisibleInUnallocatedList));
            }
        }

        #endregion
        #endregion

        #region Network bonuses
        public BonusesViewModel NetworkBonuses
        {
            get { return _networkBonuses; }
            set { SetField(ref _networkBonuses, value, nameof(NetworkBonuses)); }
        }
        #endregion

        public DeviceReadingLocalStatsViewModel LocalStatisticModel => _localStatisticModel;
        public DeviceViewModel(IDeviceContract device, ParametersSourceType deviceModelSourceType, 
            IObreFenService service, NavigationController navigationController, 
            IGameStateController gameStateController = null, StatisticReadingStateCallback statisticReadingStateCallback = null, ReplaceDeviceCallback replaceDeviceCallback = null)
        {
            _navigationController = navigationController;
            _gameStateController = gameStateController;
            // _device must be assigned before the DeviceReadingLocalStatsViewModel below, because
            // DeviceUniqueId reads the MAC address from it.
            _device = (IDevice)device;
            // The subscription is taken before FillModel, so slot and parameter updates that
            // arrive while the model is being built are still routed to OnDeviceUpdated.
            _device.DeviceUpdated += OnDeviceUpdated;
            _service = service;
            _deviceModelSourceType = deviceModelSourceType;
            _localStatisticModel = new DeviceReadingLocalStatsViewModel(DeviceUniqueId, service);

            // Needs _service and _deviceModelSourceType, which are assigned above: weapon slot
            // view models receive the service, and field devices fill their parameters from that
            // source type.
            FillModel();

            // Computed after FillModel; FillModel performs its own field-device check instead of
            // reading this property.
            IsFieldDevice = DeviceType.IsOfPhysicalType(DeviceType.FieldDevice);

            DeviceEdgesBrush = ResourceHelper.GetDeviceEdgesBrush(IsLegacy, IsBluetooth);
            InactiveDeviceEdgesBrush = ResourceHelper.GetInactiveDeviceEdgesBrush(IsLegacy, IsBluetooth);
            HoverDeviceEdgesBrush = ResourceHelper.GetHoverDeviceEdgesBrush(IsLegacy, IsBluetooth);

            DragDropGroup = IsFieldDevice ? DragDataGroupType.FixedDevices : DragDataGroupType.MobileDevices;
            _statisticReadingStateCallback = statisticReadingStateCallback;

            // The CanExecute predicates of these commands compare against the game controller's
            // state; when no controller was passed the comparison is false, so the commands stay
            // disabled.
            StartReplaceDeviceCommand = new RelayCommand(o =>
            {
                replaceDeviceCallback?.Invoke(this);
            }, o => _gameStateController?.GameState == GameStateType.Started);

            // Restart is allowed only after the game has finished. Pause and resume are allowed
            // only while it runs and toggle on whether the device currently reports Paused.
            RestartDeviceCommand = new RelayCommand(RestartDevice, o => _gameStateController?.GameState == GameStateType.Finished);
            PauseDeviceCommand = new RelayCommand(o=> PauseDevice(), c => _gameStateController?.GameState == GameStateType.Started && DeviceState != DeviceStateEnum.Paused);
            ResumeDeviceCommand = new RelayCommand(o => ResumeDevice(), c => _gameStateController?.GameState == GameStateType.Started && DeviceState == DeviceStateEnum.Paused);

            UnSelectPlayerCommand = new RelayCommand(UnSelectPlayer);
            ShowDeviceStateMessagesCommand = new RelayCommand(o => ShowDeviceStateMessagesDialog(), c => HasStateMessages);
            // Loads the current team and player id from the device so the bindable values are
            // correct before the first update event.
            RefreshCurrentValues();

            // Bonuses exist only for complex devices viewed through the network parameter source;
            // in every other case NetworkBonuses stays null.
            if (deviceModelSourceType == ParametersSourceType.Network)
            {
                if (device.Type.IsOfPhysicalType(DeviceType.Complex))
                {
                    NetworkBonuses = new BonusesViewModel(device.MacAddress, device.Version, service);
                }
            }
        }

        private void UnSelectPlayer(object o)
        {
            // Clearing TournamentPlayer also resets the device's player assignment when a player
            // was bound; see the TournamentPlayer setter.
            TournamentPlayer = null;
        }

        private void PauseDevice()
        {
            // The service accepts a list of devices; pause and resume send a single-element array
            // holding this device's MAC address.
            _service.DevicePause(new[] { DeviceUniqueId });
        }

        private void ResumeDevice()
        {
            _service.DeviceResume(new[] { DeviceUniqueId });
        }

        #region public methods

        /// <summary>
        /// Fire-and-forget: StartNew with an async lambda returns at the first await, so this
        /// method does not wait for initialization. WifiSsid is set only after Initialize
        /// completes. Intended for devices that are a BluetoothLEDeviceDisplay.
        /// </summary>
        public void InitBleDevice(IProgressNotifyModel progress)
        {
            Task.Factory.StartNew(async () =>
            {
                await ((_device as BluetoothLEDeviceDisplay).Initialize(progress));
                WifiSsid = (_device as BluetoothLEDeviceDisplay).WifiSsid;
            });
        }

        public async Task<bool> InitBleDeviceAsync()
        {
            // Awaitable variant that reports no progress and returns Initialize's result; unlike
            // InitBleDevice it does not copy WifiSsid.
            return await (_device as BluetoothLEDeviceDisplay).Initialize(new SilentProgressNotifyModel());
        }

        private void FillModel()
        {
            // A Bluetooth device or a phone has no slots.
            if (_device.ConnectionType == DeviceConnectionType.Bluetooth || !(_device is IPlayableDeviceContract))
            {
                return;
            }

            var complexDevice = _device as IPlayableDeviceContract;
            // Fresh collections are created, so a repeated call starts from empty rather than
            // merging with earlier slots.
            _slots = new Dictionary<uint, SlotViewModel>();
            Weapons = new List<WeaponSlotViewModel>();

            foreach (var slot in complexDevice.Slots)
            {
                // CreateSlotViewModel returns null for the player slot (kept in Player instead)
                // and for slot types it does not handle; those are not added to the dictionary.
                var slotViewModel = CreateSlotViewModel(slot);
                if (slotViewModel != null)
                    AddSlot(slotViewModel);
            }

            var assignedDevice = complexDevice as IPlayerAssignedDevice;
            if (assignedDevice != null)
            {
                _playerAssignment = assignedDevice.Player;
                // The handler is detached again in Dispose; the player contract is then loaded
                // immediately for the current assignment.
                assignedDevice.PlayerDataChanged += OnPlayerDataChanged;
                LoadPlayerContract();
            }

            if (DeviceType.IsOfPhysicalType(DeviceType.FieldDevice) && _deviceModelSourceType == ParametersSourceType.Network)
            {
                // Field devices viewed from the network source get their master parameters filled
                // up front; other devices fill them lazily when a slot is selected.
                FillParametersForSlot(Master);
            }
        }

        private SlotViewModel CreateSlotViewModel(ISlotContract slot)
        {
            SlotViewModel slotViewModel = null;
            // Master is set as a side effect for master, field-device and additional-device slots;
            // if several such slots exist, the last one processed wins.
            switch (slot.GetLogicalSlotType())
            {
                case LogicalSlotType.Master:
                    {
                        slotViewModel = new SensorSlotViewModel(slot);
                        Master = (SensorSlotViewModel)slotViewModel;
                        break;
                    }

                case LogicalSlotType.Player:
                    Player = new SlotViewModel(slot);
                    break;

                case LogicalSlotType.Weapon:
                    {
                        // The modal controller doubles as the progress reporter; when it is null
                        // the cast is also null and a silent reporter is used instead.
                        slotViewModel = new WeaponSlotViewModel(slot, DeviceUniqueId, _service, (IProgressNotifyModel)ModalController.Instance ?? new SilentProgressNotifyModel());
                        break;
                    }

                case LogicalSlotType.FieldDevice:
                    {
                        slotViewModel = new FieldSlotViewModel(slot, ModalController.Instance);
                        Master = (FieldSlotViewModel)slotViewModel;
                        break;
                    }
                
                case LogicalSlotType.Sensor:
                    slotViewModel = new SensorSlotViewModel(slot);
                    break;

                case LogicalSlotType.AdditionalDevice:
                    {
                        slotViewModel = new AdditionalSlotViewModel(slot);
                        Master = (AdditionalSlotViewModel)slotViewModel;
                        break;
                    }

                case LogicalSlotType.Unknown:
                case LogicalSlotType.CommunicationDevice:
                    slotViewModel = new SlotViewModel(slot);
                    break;
            }

            return slotViewModel;
            
        }

        private void OnPlayerDataChanged(IPlayerAssignment assignment)
        {
            var reload = false;
            if (assignment != null)
            {
                // A reload is needed when the database id differs from the previous assignment or
                // from the loaded contract. Example: previous id 5 and new id 7 triggers a reload,
                // while a null assignment keeps the old one and only raises notifications.
                reload = _playerAssignment?.PlayerDbId != assignment.PlayerDbId || _playerDataContract?.Id != assignment.PlayerDbId;
                _playerAssignment = assignment;
            }

            OnPropertyChanged(nameof(PlayerDataContract));
            OnPropertyChanged(nameof(PlayerName));
            OnPropertyChanged(nameof(PlayerNickName));
            OnPropertyChanged(nameof(PlayerPhoneNumber));
            OnPropertyChanged(nameof(HasMobilePlayerBinding));
            OnPropertyChanged(nameof(PlayerImagePath));

            if (reload)
            {
                LoadPlayerContract();
            }
        }

        private void LoadPlayerContract()
        {
            if (_playerAssignment?.PlayerDbId != null)
            {
                // Task.Result blocks the calling thread until GetPlayer completes; with no
                // database id the contract is cleared instead.
                var task = Task.Run(async () => (await _service.GetPlayer(_playerAssignment.PlayerDbId.Value)));
                _playerDataContract = task.Result;
            }
            else
            {
                _playerDataContract = null;
            }
        }

        public void RefreshCurrentValues()
        {
            // Non-playable devices keep their current team and player id.
            if (!(_device is IPlayableDeviceContract complexDevice))
                return;

            TeamColor = complexDevice.GetCurrentTeam();
            PlayerId = complexDevice.GetCurrentPlayerId();
            // Role and DeviceName are raised without being changed here, so bindings re-read them
            // after a server-control change.
            OnPropertyChanged(nameof(Role));
            OnPropertyChanged(nameof(DeviceName));
        }

        public void RefreshCurrentTeamColor()
        {
            if (!(_device is IPlayableDeviceContract complexDevice))
                return;

            TeamColor = complexDevice.GetCurrentTeam();
        }

        public void RefreshCurrentPlayerId()
        {
            if (!(_device is IPlayableDeviceContract complexDevice))
                return;

            PlayerId = complexDevice.GetCurrentPlayerId();
        }

        /// <summary>
        /// Gets current values for all slot parameters
        /// </summary>
        public void RefreshSlotValues()
        {
            // _slots is null after Dispose, and then nothing is refreshed.
            if (_slots == null)
                return;
            foreach (var slot in GetSlots())
            {
                // Re-reads each slot's base parameters with their dictionaries reset, then
                // rebuilds the display for the selected slot.
                slot.InitBaseSlotParameters(resetDictionaries: true);
                slot.NotifyPublicPropertiesChanged();
            }

            FillParametersForSelectedSlot();
        }

        public async Task<IResult> ApplyDeviceNetworkSettings(string password, IProgressNotifyModel progress)
        {
            // Uses the SSID currently held by the view model.
            return await ApplyDeviceNetworkSettings(WifiSsid, password, progress);
        }

        public async Task<IResult> ApplyDeviceNetworkSettings(string ssid, string password, IProgressNotifyModel progress)
        {
            if (_device.ConnectionType != DeviceConnectionType.Bluetooth)
                return Result.GenerateFail("Attempt to change network settings for non BLE device");

            // Only the SSID is validated here; the password is passed to the service as given.
            if (string.IsNullOrEmpty(ssid))
                return Result.GenerateFail("Network name and password are required to be non empty");

            // WifiSsid is updated before the write, so it keeps the new name even if the service
            // call fails.
            WifiSsid = ssid;
            var bleDevice = _device as BluetoothLEDeviceDisplay;

            var res = await _service.DeviceWriteWifiSettings(bleDevice.MacAddress, WifiSsid, password, progress);
            if (!res.Ok)
                return Result.GenerateFail(res.Message);

            return Result.GenerateSuccess();

        }

        public void DisposeBleConnection()
        {
            var bleDevice = _device as BluetoothLEDeviceDisplay;
            bleDevice?.DisposeBleDevice();
        }

        public async Task<IResult> UpdateFirmware(IProgressNotifyModel progress)
        {
            // Firmware chain: the selected slot is used, with that slot's own firmware path.
            if (!(SelectedSlot is PhysicalSlotViewModel phySlot))
                return Result.GenerateFail("Not a physical slot");
            return await UpdateFirmware(progress, phySlot);
        }

        public async Task<IResult> UpdateFirmware(IProgressNotifyModel progress, PhysicalSlotViewModel slot)
        {
            return await UpdateFirmware(progress, slot, slot.FirmwareFilePath);
        }

        public async Task<IResult> UpdateFirmware(IProgressNotifyModel progress, PhysicalSlotViewModel slot, string firmwareFilePath)
        {
            // The same localized error is returned both for non-playable devices and for a missing
            // slot.
            if (!(_device is IPlayableDeviceContract settingsDevice))
            {
                return Result.GenerateFail(GetMessage("ErrDeviceNotSuitable"));
            }

            if (slot == null)
            {
                return Result.GenerateFail(GetMessage("ErrDeviceNotSuitable"));
            }
            // The file is checked for existence, access and compatibility before any bytes are
            // sent to the device.
            var checkResult = await CheckFirmwareCompatibility(slot.SlotNumber, firmwareFilePath);
            if (!checkResult.Ok)
                return checkResult;
            // The file id depends on protocol version: 0 for V11_15 and later, 18 for older
            // devices; both are below the sound threshold in WriteDeviceFile, so the file is
            // treated as hex or bin.
            var fileId = (uint)(Version >= ProtocolVersion.V11_15 ? 0 : 18);
            IResult writeResult = await WriteDeviceFile(firmwareFilePath, slot.SlotNumber, fileId, progress);
            if (!writeResult.Ok)
                return Result.GenerateFail(GetMessage("ErrUpdatingFirmware", slot.SlotName) + Environment.NewLine + writeResult.Message);
            // Reached only after a successful write; slot properties are refreshed afterwards so
            // the UI re-reads slot data.
            _device.Log($"Write file result {(writeResult.Ok ? "ok" : "fail")} {writeResult.Message}");
            slot.NotifyPublicPropertiesChanged();
            return Result.GenerateSuccess(LocalizationHelper.GetMessageByKey("UpdatingFirmwareSuccess"));
        }

        #endregion Public methods

        public async Task<IResult> CheckFirmwareCompatibility(uint slotNumber, string firmwareFilePath)
        {
            if (!File.Exists(firmwareFilePath))
                return Result.GenerateFail(GetMessage("ErrFileNotFound", firmwareFilePath));

            try
            {
                // Opening and closing the file turns missing read access into a failed result;
                // other exceptions propagate to the caller.
                using (File.OpenRead(firmwareFilePath)) { }
            }
            catch (UnauthorizedAccessException e)
            {
                return Result.GenerateFail(e.Message);
            }

            const int fileHeaderLength = 100;
            // Sends the first 100 bytes as header and the size in thousands of bytes, using
            // integer division: a 250,999-byte file gives 250.
            var fileHeader = ReadFirstBytes(firmwareFilePath, fileHeaderLength);
            var fileSize = new FileInfo(firmwareFilePath).Length / 1000;

            var checkResult = await _service.DeviceCheckFileCompatibility(DeviceUniqueId, fileHeader, fileSize, slotNumber, 1u, FileDataType.Bin);
            // Any service failure is mapped to one localized message; the service's own message is
            // not passed on.
            return checkResult.Ok
                ? Result.GenerateSuccess()
                : Result.GenerateFail(GetMessage("ErrorWeaponFirmwareType"));
        }

        private string GetMessage(string messageKey, params string[] messageArgs)
        {
            var message = LocalizationHelper.GetMessageByKey(messageKey);
            // The localized template is filled with the arguments through string.Format, which
            // throws FormatException if the template refers to more arguments than are supplied.
            return string.Format(message, messageArgs);
        }

        private async Task<IResult> WriteDeviceFile(string filePath, uint slotNumber, uint fileId,
            IProgressNotifyModel progress)
        {
            byte[] data = new byte[0];
            // Ids of 65536 and above are treated as sound files. Otherwise an extension ending in
            // "hex" (case-sensitive, e.g. ".hex") selects Intel hex conversion to binary, and
            // anything else is sent as raw bytes.
            var isSound = fileId >= 65536;
            var extension = Path.GetExtension(filePath);
            FileDataType dataType = isSound ? FileDataType.Sound : extension.EndsWith("hex") ? FileDataType.Hex : FileDataType.Bin;
            if (dataType == FileDataType.Hex)
            {
                data = IntelHexToBinConverter.HexStringToBin(File.ReadAllText(filePath));
            }
            else
            {
                data = File.ReadAllBytes(filePath);
                if (isSound)
                {
                    // For sound files only the parsed audio data is sent, not the whole file.
                    data = SoundFileHelper.ParseSoundFile(data).AudioData;
                }
            }
            return await _service.DeviceWriteFile(DeviceUniqueId, data, slotNumber, fileId, dataType, progress);
        }

        /// <summary>
        /// Always returns an array of exactly count bytes: a short file leaves the tail zero, and
        /// an empty name or denied access returns all zeros. A missing file throws, which is why
        /// CheckFirmwareCompatibility tests for existence first.
        /// </summary>
        public byte[] ReadFirstBytes(string fileName, int count)
        {
            var result = new byte[count];
            if (string.IsNullOrEmpty(fileName))
            {
                return result;
            }
            try
            {
                using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    var count1 = stream.Read(result, 0, result.Length);
                    stream.Close();
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
            return result;
        }


        /// <summary>
        /// Writes device file on user acquisition
        /// </summary>
        private async Task<IResult> WriteDeviceFile(byte[] fileData, FileDataType fileDataType, uint slotNumber, uint fileId, IProgressNotifyModel progress)
        {
            // Sends caller-supplied bytes as they are, with no conversion by file type.
            return await _service.DeviceWriteFile(DeviceUniqueId, fileData, slotNumber, fileId, fileDataType, progress);
        }

        /// <summary>
        /// Applies pending weapon types first and then all parameters; failures are collected into
        /// one summary instead of stopping the sequence. The summary is shown through
        /// AppliedChangesMessage, which clears itself after 5 seconds.
        /// </summary>
        public async Task<IResult> WriteParametersValuesAsync(bool applyWeaponType, IProgressNotifyModel progress)
        {
            var applyChangesSummaryErrorMesssage = "";

            if (applyWeaponType)
            {
                foreach (WeaponSlotViewModel slot in Weapons)
                {
                    // Only connected weapons with unsaved type changes are sent; the pending flag
                    // is cleared only after a successful apply, so a failed slot is retried on the
                    // next call.
                    if (slot.SlotState != SlotState.Disconnected && slot.HasWeaponTypeChanges)
                    {
                        var res = await ApplyWeaponType(slot, progress);
                        if (res.Ok)
                            slot.HasWeaponTypeChanges = false;
                        else
                            applyChangesSummaryErrorMesssage += $"Error applying weapon type to {slot.SlotName}: {res.Message};";
                    }
                }
            }

            var parametersResult = await WriteParametersValuesInner();
            if (!parametersResult.Ok)
                applyChangesSummaryErrorMesssage += parametersResult.Message;

            var resultOk = string.IsNullOrEmpty(applyChangesSummaryErrorMesssage);
            var summaryMessage = resultOk
                ? LocalizationHelper.GetMessageByKey("ChangesSuccessfullyApplied")
                : string.Format(LocalizationHelper.GetMessageByKey("ErrChangesApplied"), applyChangesSummaryErrorMesssage);
            var result = resultOk
                ? Result.GenerateSuccess()
                : Result.GenerateFail(summaryMessage);
            AppliedChangesMessage = summaryMessage;
            if (result.Ok)
                CommonSoundPlayer.PlayNotificationParametersSavedSound();
            return result;
        }

        public async Task<IResult> WriteParametersValuesInner()
        {
            if (!(_device is IPlayableDeviceContract device))
                return Result.GenerateFail("Unable to write parameters to this device");

            // Parameter writes are refused while the device runs a local game.
            if (IsInLocalGame)
                return Result.GenerateFail(LocalizationHelper.GetMessageByKey("DeviceInLocalGame"));
           
            var slots = GetSlots();
            var parametersUpdate = slots.SelectMany(x => x.GetParametersToSave()).ToList();
            if (Player != null)
                parametersUpdate = parametersUpdate.Union(Player.GetParametersToSave()).ToList();

            var applyMessageError = "";

            var commandResult = await _service.DeviceWriteParameters(device.MacAddress, parametersUpdate.ToArray());
            if (commandResult.Ok)
            {
                // After a successful write, every slot and the player slot raise their properties
                // so the UI re-reads the saved values.
                foreach (var slot in slots)
                {
                    slot.NotifyPublicPropertiesChanged();
                }
                Player?.NotifyPublicPropertiesChanged();
            }
            else
            {
                applyMessageError += commandResult.Message;
            }

            return string.IsNullOrEmpty(applyMessageError) ? Result.GenerateSuccess() : Result.GenerateFail(applyMessageError);
        }

        public async Task<IResult> ApplyWeaponType(WeaponSlotViewModel slot, IProgressNotifyModel progress)
        {
            // A disconnected slot fails; a slot without type changes succeeds without contacting
            // the device.
            if (slot.SlotState == SlotState.Disconnected)
                return Result.GenerateFail("Device disconnected");
            if (slot.SlotState == SlotState.Disconnected || !slot.HasWeaponTypeChanges)
                return Result.GenerateSuccess();
            ISoundFileData soundsFile = null;
            var wpnType = slot.WeaponTypeParam.Value;

            // Only V11_15 and later devices get the type-specific sound file; older devices
            // receive an array holding a single null entry.
            if (Version >= ProtocolVersion.V11_15)
            {
                soundsFile = slot.SoundsModel.GetSpecificForByWeaponTypeFiles(wpnType);
            }

            return await _service.DeviceApplyWeaponType(DeviceUniqueId, slot.SlotNumber, wpnType, new[] { soundsFile }, progress);
        }

        public void FillParametersForSelectedSlot()
        {
            // The backing field is written directly, because assigning SelectedSlot would call
            // this method again from the setter.
            if (SelectedSlot == null)
                _selectedSlot = Master;

            if (_selectedSlot == null)
                return;

            FillParametersForSlot(_selectedSlot);
        }

        public void FillParametersForSlot(SlotViewModel slot)
        {
            _parametersDisplay = new WpfObservableRangeCollection<ParametersGroupViewModel>();
            // Slot parameters are fetched from the device only once per slot, while
            // DisplayParametersFilled is false; later calls reuse what the slot holds. The device
            // must be playable.
            if (!slot.DisplayParametersFilled)
            {
                var parameters = (_device as IPlayableDeviceContract).GetSlotParametersDisplay(slot.SlotNumber, _deviceModelSourceType);
                slot.FillParameters(parameters);
            }
            // A new collection is built from the slot's groups, and the backing field is written
            // directly so each notification is raised exactly once.
            _parametersDisplay = new WpfObservableRangeCollection<ParametersGroupViewModel>(slot.GetDisplayParameters());
            OnPropertyChanged(nameof(ParametersDisplay));
            OnPropertyChanged(nameof(IsTTCTabVisible));
        }

        private void OnDeviceUpdated(IDeviceUpdateArguments args)
        {
            // Routes each device event by its update type; types not listed are ignored.
            switch (args.UpdateType)
            {
                case DeviceUpdateType.DeviceState:
                {
                    OnDeviceStateChanged(args);
                    break;
                }

                case DeviceUpdateType.SlotState:
                {
                    OnDeviceSlotStateChanged(args);
                    break;
                }

                case DeviceUpdateType.ParameterValue:
                {
                    OnDeviceParametersUpdate(args);
                    break;
                }

                case DeviceUpdateType.UpdateResult:
                {
                    OnDeviceUpdateResult(args);
                    break;
                }

                case DeviceUpdateType.ServerControl:
                {
                    RefreshCurrentValues();
                    break;
                }

                case DeviceUpdateType.SetGamePreset:
                    var setPresetArgs = args as DeviceSetGamePresetUpdateArguments;
                    // The preset result is stored and ReadyToStart is raised so bindings re-read
                    // readiness.
                    GamePresetSetResult = setPresetArgs.SetPresetResult;
                    OnPropertyChanged(nameof(ReadyToStart));
                    break;
            }
        }

        private void OnDeviceStateChanged(IDeviceUpdateArguments args)
        {
            // A state change can alter every derived flag, so all dependent properties are raised
            // and the master slot refreshes its own.
            OnPropertyChanged(nameof(DeviceState));
            OnPropertyChanged(nameof(DeviceConnectedToNetwork));
            OnPropertyChanged(nameof(IsDragDisabled));
            OnPropertyChanged(nameof(DeviceName));
            OnPropertyChanged(nameof(IsInLocalGame));
            OnPropertyChanged(nameof(IsInNetworkGame));
            OnPropertyChanged(nameof(IsPlayerAlive));
            LastStateChangedTime = DateTime.Now;
            Master?.NotifyPublicPropertiesChanged();
        }

        private void OnDeviceSlotStateChanged(IDeviceUpdateArguments args)
        {
            if (!(args is DeviceSlotStateUpdateArguments slotArgs))
                return;

            // Logs before the null checks below, so a slot-state event must always carry a slot.
            _device.Log($"!!! STATE Slot {slotArgs.Slot.SlotNumber} {slotArgs.Slot.SlotType} {slotArgs.Slot.GetSlotName()} state changed to {slotArgs.Slot.State}");

            var deviceSlot = slotArgs.Slot;
            var forceUpdate = slotArgs.ForceUpdate;

            // Events for missing slots, events after Dispose, and player-slot events are ignored;
            // the player slot is not kept in the dictionary.
            if (deviceSlot == null || _slots == null)
                return;

            if (deviceSlot.GetLogicalSlotType() == LogicalSlotType.Player)
                return;

            var slot = GetSlots().FirstOrDefault(x => x.SlotNumber == deviceSlot.SlotNumber);
            if (slot != null)
            {
                // The non-short-circuit | gives the same result as || here. Parameters are reset
                // when the slot is disconnected or a forced update arrives.
                if (slot.SlotState == SlotState.Disconnected | forceUpdate)
                {
                    slot.ResetParameters();
                }

                if (slot.IsInActiveState() | forceUpdate)
                {
                    // Active or forced slots re-read their parameters from the device; if the
                    // serial number changed, a different physical unit now occupies that slot
                    // number, so the slot source is replaced first.
                    var slotParameters = _playableDevice.GetSlotParametersDisplay(slot.SlotNumber, _deviceModelSourceType);
                    if (deviceSlot.SerialNumber != slot.SerialNumber)
                        slot.UpdateSource(deviceSlot);
                    slot.FillParameters(slotParameters);
                    slot.NotifyPublicPropertiesChanged();
                }

                // A forced update always moves the selection back to the master slot.
                if (forceUpdate)
                    SelectedSlot = Master;

                slot.NotifySlotVisibilityChanged();
            }
            else if (deviceSlot.State != SlotState.Disconnected && deviceSlot.Version >= ProtocolVersion.V11_15)
            {
                // A slot number not yet known is added only when it reports connected and uses
                // protocol V11_15 or later; other unknown slots are ignored.
                slot = CreateSlotViewModel(deviceSlot);
                AddSlot(slot);
            }
            
            // The selection returns to Master when nothing is selected or when the selected slot
            // has just disconnected.
            if (SelectedSlot == null || ( SelectedSlot == slot && slot != null && slot.SlotState == SlotState.Disconnected))
                SelectedSlot = Master;

            OnPropertyChanged(nameof(IsOneWeaponAvailable));
            OnPropertyChanged(nameof(IsHeadOnlyAvailable));

            // Weapon slot changes can change which weapon fills each position, so the weapon
            // accessors are raised.
            if (slot != null && slot.SlotType == LogicalSlotType.Weapon)
            {
                var fwp = Weapons.FirstOrDefault();
                _device.Log($"!!! SLOT STATE Slot {slot.SlotNumber} {slot.SlotType} {slot.SlotName} state changed to {slot.SlotState}");
                _device.Log($"!!! WEAPON STATE Slot {fwp.SlotNumber} {fwp.SlotType} {fwp.SlotName} state changed to {fwp.SlotState}");
                OnPropertyChanged(nameof(FirstWeapon));
                OnPropertyChanged(nameof(SecondWeapon));
                OnPropertyChanged(nameof(OnlyWeapon));
            }
        }

        private void OnDeviceParametersUpdate(IDeviceUpdateArguments args)
        {
            if (!(args is DeviceParametersValueUpdateArguments paramsArgs))
                return;

            // A snapshot keyed by slot number, used for the lookups below.
            var slots = GetSlots()?.ToDictionary(k => k.SlotNumber);
            if (slots == null)
                return;

            foreach (var (slotNumber, parameterType) in paramsArgs.UpdatedParameters)
            {
                // Looks up the device-side parameter and the matching view model slot; an unknown
                // slot leaves slot null and the ?. calls skip it.
                var updateParameter = _playableDevice?.Slots.FirstOrDefault(x => x.SlotNumber == slotNumber)?[parameterType];
                slots.TryGetValue(slotNumber, out SlotViewModel slot);
                var g = (uint)parameterType;
                if (g == TEAM_COLOR_PARAMETER_ID)
                    RefreshCurrentTeamColor();

                if (g == TTC_TEAM_COLOR_PARAMETER_ID)
                    RefreshCurrentTeamColor();

                if (g == PLAYER_ID_PARAMETER_ID)
                    RefreshCurrentPlayerId();

                if (g == DEVICE_NAME_PARAMETER_ID)
                {
                    OnPropertyChanged(nameof(DeviceName));
                    slot?.NotifyPublicPropertiesChanged();
                }

                if (g == MASTER_IDENTIFICATION_NUMBER_PARAMETER_ID)
                    slot?.NotifyDynamicPropertiesChanged();
                // Parameter values are copied only when the update has no source type or matches
                // this view model's source. Example: a Network-sourced view model ignores values
                // from another non-None source, although the team, player id and name checks above
                // still run.
                if (paramsArgs.SourceType == ParametersSourceType.None ||
                    paramsArgs.SourceType == _deviceModelSourceType)
                {
                    if (updateParameter != null)
                        slot?.UpdateParameterSource(updateParameter);
                    slot?.NotifyPublicPropertiesChanged();
                }
            }
        }

        private void OnDeviceUpdateResult(IDeviceUpdateArguments args)
        {
            if (!(args is DeviceUpdateResultArguments updateResultArgs))
                return;

            // Only failed update results are kept, as error messages with the newest first;
            // successes are ignored.
            if (!updateResultArgs.Ok)
            {
                AddDeviceStateMessage(DeviceStateMessageType.Error, updateResultArgs.Message);
            }
        }

        /// <summary>
        /// Sets player unique identifier for this device
        /// </summary>
        public void SetPlayerId(ushort playerId)
        {
            // Sets only the local value; it is sent to the device with the next game preset.
            PlayerId = playerId;
        }


        public async Task<IResult> SetGamePreset(IScenarioDataContract scenario, TeamValue teamColor, IPlayerRoleDataContract role = null)
        {
            // The device is marked allocated and its team set locally before the preset is sent,
            // and the previous preset result is cleared.
            IsAllocated = true;
            TeamColor = teamColor;
            GamePresetSetResult = null;
            List<IParameterContractBase> parameterList = new List<IParameterContractBase>();
            parameterList.AddRange(scenario.Parameters);

            var hasTargetSetup = scenario.Parameters.FirstOrDefault(x => x.ParameterIdentification ==
                                                        ParameterIdentification.GameFinishConditionType)
                                                            as IParameterContract<GameFinishConditionType>;
            var targetRoles = scenario.Roles;

            // The target role is removed only when the scenario has a finish-condition parameter
            // without the PlayerTarget flag; without that parameter every role is kept.
            if (hasTargetSetup != null && !hasTargetSetup.Value.HasFlag(GameFinishConditionType.PlayerTarget))
            {
                targetRoles = scenario.Roles.Where(x => x.Code != PlayerRoleType.Target.ToString());
            }

            // The explicit role wins over the current one; -1 means no role was chosen.
            var selectedRoleId = (role ?? Role)?.Id ?? -1;
            ScenarioRoles = new WpfObservableRangeCollection<IPlayerRoleDataContract>(targetRoles);

            var defaultRole = GetScenarioDefaultRole();
            // The chosen role is kept only if its id exists in the new scenario; otherwise the
            // scenario default is used, which may be null. Example: current role id 3 with new
            // roles {1,2} gives the default.
            if (selectedRoleId != -1 && ScenarioRoles.Count(x => x.Id == selectedRoleId) != 0)
            {
                // _role is written directly so SetRole does not send a separate role preset; the
                // role's parameters travel in the single preset call below.
                _role = ScenarioRoles.FirstOrDefault(x => x.Id == selectedRoleId);
            }
            else
            {
                _role = defaultRole;
            }

            if (Role?.Parameters != null)
                parameterList.AddRange(Role.Parameters);
            OnPropertyChanged(nameof(Role));

            return await _service.SetDeviceGamePreset(DeviceUniqueId, PlayerId, teamColor, parameterList.ToArray(), true);
        }

        private async Task SetRolePreset(IPlayerRoleDataContract role)
        {
            if (role?.Parameters == null)
                return;

            // Only the Default role code passes true as the last preset argument; other roles pass
            // false.
            var isGetDefault = role.Code == PlayerRoleType.Default.ToString();
            await _service.SetDeviceGamePreset(DeviceUniqueId, PlayerId, TeamColor, role.Parameters.ToArray(), isGetDefault);
        }

        public async Task SetTeamColor(TeamValue teamColor)
        {
            TeamColor = teamColor;
            // Without a service the colour changes only locally.
            if (_service == null)
                return;

            List<IParameterContractBase> parameterList = new List<IParameterContractBase>();
            // Sends the team with an empty parameter list.
            await _service.SetDeviceGamePreset(DeviceUniqueId, PlayerId, teamColor, parameterList.ToArray(), false);
        }

        /// <summary>
        /// Assigns player role to device
        /// </summary>
        private void SetRole(IPlayerRoleDataContract value)
        {
            // A null role is replaced by the scenario default, which is itself null when no roles
            // or no default exist.
            if (value == null)
                value = GetScenarioDefaultRole();

            if (value == null || !value.Equals(_role))
            {
                SetField(ref _role, value, nameof(Role));
                // The role preset is started without being awaited, so the setter returns before
                // the device write finishes.
                SetRolePreset(value);
            }
        }
        private IPlayerRoleDataContract GetScenarioDefaultRole()
        {
            // Without scenario roles there is no default, and null is returned.
            if(ScenarioRoles == null)
                return null;
            return ScenarioRoles.FirstOrDefault(x => x.IsScenarioDefaultRole);
        }

        public byte IndexOfParam(ParameterIdentification parameter, uint slotNumber, DeviceType deviceType = null)
        {
            return _playableDevice?.IndexOfParam(parameter, slotNumber, deviceType) ?? 0;
        }

        #region Clear device binding

        public void UnsetTeam(bool removeServerControl)
        {
            // The binding is cleared locally and the player id is released for reuse by the
            // provider.
            IsAllocated = false;
            IsSelected = false;
            PlayerIdProvider.Instance.ReleasePlayerId(DeviceUniqueId);
            if (removeServerControl)
            {
                // Blocks until the server-control command completes; the role is then cleared
                // through the backing field, so no role preset is sent.
                var cmdResult = _service.DeviceSetServerControl(DeviceUniqueId, false).Result;
                SetField(ref _role, null, nameof(Role));
            }
        }
        #endregion

        #region Tournament player
        private void SetTournamentPlayer(TournamentPlayerViewModel player)
        {
            if (player == null)
                return;
            // Runs in the background and sends the player's details with the current UTC time; the
            // result is not observed.
            Task.Run(async () =>
            {
                await _service.PlayerUpdate(DeviceUniqueId, player.Id, player.Name,player.NickName, player.PhoneNumber,  player.ImagePath, DateTime.UtcNow);
            });
        }

        public void UnSetTournamentPlayer()
        {
            // Resets the device's player assignment only when a tournament player is currently
            // bound.
            if (TournamentPlayer != null)
                ResetPlayer();
        }
        public void ClearTournamentBindings()
        {
            UnSetTournamentPlayer();
            TournamentPlayer = null;
        }

        public TournamentPlayerViewModel TournamentPlayer
        {
            get
            {
                return _tournamentPlayer;
            }

            set
            {
                var hadPlayer = _tournamentPlayer != null;
                // The previous player is deselected before the swap and the new one selected
                // after, so at most one player shown here is marked selected by this device.
                if (_tournamentPlayer != null)
                    _tournamentPlayer.IsSelected = false;

                SetField(ref _tournamentPlayer, value, nameof(TournamentPlayer));

                if(_tournamentPlayer != null)
                    _tournamentPlayer.IsSelected = true;

                // Clearing resets the device assignment only if a player was bound before; any
                // non-null value is pushed to the device, even when it is the same player again.
                if (value == null)
                {
                    if (hadPlayer)
                        ResetPlayer();
                    return;
                }

                SetTournamentPlayer(value);
            }
        }

        #endregion

        #region Device actions

        public void RestartDevice(object obj)
        {
            Task.Run(async () =>
            {
                // Fire-and-forget reset with slot number 0; RestartDeviceSlot passes a specific
                // slot number.
                await _service.DeviceReset(DeviceUniqueId, 0);
            });
        }

        public void RestartDeviceSlot(uint slotNumber)
        {
            Task.Run(async () =>
            {
                await _service.DeviceReset(DeviceUniqueId, slotNumber);
            });

        }

        public async Task<IResult> ClearStatistic()
        {
            return await _service.CleanDeviceStatistic(DeviceUniqueId);
        }



        public void SelectSlotByNumber(uint slotNumber)
        {
            if (IsBluetooth)
                return;

            // Only physical slots can be selected; an unknown number or a non-physical slot leaves
            // the selection unchanged.
            var slot = GetSlots().FirstOrDefault(x => x.SlotNumber == slotNumber);
            if (slot != null)
            {
                if (slot is PhysicalSlotViewModel physical)
                    SelectedSlot = physical;
            }
        }

        public void ResetPlayer(object obj = null)
        {
            // The application setting decides whether the game binding is reset as well; devices
            // without player assignment are left alone.
            bool resetGameBinding = SettingsModel.Instance.ResetMobilePlayerOnSessionFinished;
            var device = _device as IPlayerAssignedDevice;
            device?.ResetPlayerAssignment(resetGameBinding);
        }

        public void SetPlayerNickName()
        {
            if (_device is IPlayerAssignedDevice)
            {
                // The nickname is either the device name or a random one, depending on settings;
                // this needs _playerAssignment, which FillModel stores for assigned devices.
                if (SettingsModel.Instance.UseComplexNameAsNickname)
                    _playerAssignment.SetNickName(DeviceName);
                else
                    _playerAssignment.SetRandomNickName();
            }
        }

        #region Statistic

        public void SetCurrentStatistic(IDeviceStatisticProvider deviceStatisticProvider)
        {
            // The old provider's handler is detached before switching, so events from a replaced
            // provider are no longer forwarded.
            if (_deviceStatisticProvider != null)
                _deviceStatisticProvider.PropertyChanged -= StatisticOnPropertyChanged;

            _deviceStatisticProvider = deviceStatisticProvider;
            _deviceStatisticProvider.PropertyChanged += StatisticOnPropertyChanged;
            // Copying the status through the property also updates IsStatisticReadingFinished.
            StatisticStatus = _deviceStatisticProvider.StatisticStatus;
            OnPropertyChanged(nameof(IsPlayerAlive));
        }

        private void StatisticOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Provider properties are matched by name against this class's property names, so the
            // provider must use the same names for the forwarding to work.
            if (e.PropertyName == nameof(FieldState))
            {
                FieldState = _deviceStatisticProvider.FieldState;
            }

            if (e.PropertyName == nameof(StatisticStatus))
            {
                StatisticStatus = _deviceStatisticProvider.StatisticStatus;
                // Every status change is also forwarded to the optional reading-state callback.
                _statisticReadingStateCallback?.Invoke(new DeviceStatisticReadingModel(DeviceUniqueId, StatisticStatus));
            }

            if (e.PropertyName == nameof(TeamColor))
            {
                TeamColor = _deviceStatisticProvider.TeamColor;
            }

            if (e.PropertyName == nameof(IsPlayerAlive))
            {
                OnPropertyChanged(nameof(IsPlayerAlive));
            }
        }

        #endregion
        /// <summary>
        /// Writes field device preset information
        /// </summary>
        public async Task<IResult> SetFieldDevicePreset(string deviceName, TeamValue team, byte index, IParameterViewModelBase scenarioParameter)
        {
            // The player id is either read from the device or taken from the provider by MAC
            // address, depending on settings.
            var playerId = SettingsModel.Instance.PlayerIdFromSettings ? GetLocalPlayerId() : PlayerIdProvider.Instance.GetPlayerId(DeviceUniqueId);
            var physicalType = DeviceType.GetNearestPhysicalParent();
            // The game type index is written into the master slot, with the parameter located
            // through the nearest physical parent type; that same parameter is then sent together
            // with the scenario parameter.
            Master.SetParameterValue<byte>(_playableDevice.IndexOfParam(ParameterIdentification.GameType, Master.SlotNumber, physicalType), index);
            var gameTypeParameter = Master.GetParameterViewModel(_playableDevice.IndexOfParam(ParameterIdentification.GameType, Master.SlotNumber, physicalType));
            var result = await _service.SetDeviceGamePreset(DeviceUniqueId, playerId, deviceName, team, new[] { gameTypeParameter, scenarioParameter }, true);

            // The team is re-read from the device after the preset is sent.
            RefreshCurrentTeamColor();

            return result;
        }

        public IResult SetWeaponDefaultParameters(IWeaponDataContract weaponDb)
        {
            foreach (var parameter in weaponDb.Parameters)
            {
                // Each weapon database parameter is copied into the matching view model of the
                // selected slot; parameters without a match are skipped.
                var viewModel = SelectedSlot.GetParameterViewModel(_playableDevice.IndexOfParam(parameter.ParameterIdentification, SelectedSlot.SlotNumber, DeviceType));
                viewModel?.SetValueFromSource(parameter);
            }
            var serialNumber = $"{SelectedSlot.SerialNumber}";
            // The name is built from the slot's serial number; for example, serial 1234 gives
            // "Weapon_1234". A success result is always returned.
            var name = "Weapon_" + serialNumber;
            SelectedSlot.SetParameterValue(_playableDevice.IndexOfParam(ParameterIdentification.DeviceName, SelectedSlot.SlotNumber, DeviceType), name);
            return Result.GenerateSuccess();
        }

        public void ResetStatsRelatedStatuses()
        {
            // Statuses are reset through the properties so the finished flag and bindings follow;
            // the provider is detached and the callback receives the None status.
            StatisticStatus = DeviceStatisticReadingStatus.None;
            FieldState = FieldDeviceState.None;
            if (_deviceStatisticProvider != null)
            {
                _deviceStatisticProvider.PropertyChanged -= StatisticOnPropertyChanged;
                _deviceStatisticProvider = null;
            }
            _statisticReadingStateCallback?.Invoke(new DeviceStatisticReadingModel(DeviceUniqueId, StatisticStatus));
            // Device types that cannot set a team colour fall back to White.
            if (!DeviceType.SetTeamColorAvailable)
                TeamColor = TeamValue.White;
        }

        public IPlayerAssignedDevice ToPlayerAssignedDevice()
        {
            return _device as IPlayerAssignedDevice;
        }

        public byte GetFieldDeviceGameType()
        {
            // Returns 0 for devices that are not field devices.
            if (!DeviceType.IsOfPhysicalType(DeviceType.FieldDevice))
                return 0;

            return Master.GetParameterValue<byte>(_playableDevice.IndexOfParam(ParameterIdentification.GameType,
                Master.SlotNumber, DeviceType));
        }

        public T GetFieldParameterValue<T>(DeviceType deviceType, ParameterIdentification type)
        {
            if (!DeviceType.IsOfPhysicalType(DeviceType.FieldDevice))
                return default(T);

            // Master is a FieldSlotViewModel for field devices, because CreateSlotViewModel
            // assigns it from the field-device slot.
            return ((FieldSlotViewModel)Master).GetLogicalGroupParameterValue<T>(deviceType, type);

        }

        #endregion Device actions

        public void Log(string message)
        {
            _device.Log($"{message}");
        }

        public override void Dispose()
        {
            // Detaches every handler attached by this view model, then disposes the slots and
            // nulls the dictionary, which turns later slot-dependent calls into no-ops.
            if (_deviceStatisticProvider != null)
            {
                _deviceStatisticProvider.PropertyChanged -= StatisticOnPropertyChanged;
                _deviceStatisticProvider = null;
            }
            _device.DeviceUpdated -= OnDeviceUpdated;
            var assignedDevice = _device as IPlayerAssignedDevice;
            if (assignedDevice != null)
            {
                assignedDevice.PlayerDataChanged -= OnPlayerDataChanged;

            }
            if (_slots != null)
            {
                GetSlots().ForEach(x => x.Dispose());
                _slots = null;
            }
        }

        #region private methods

        private void AddDeviceStateMessage(DeviceStateMessageType type, string message)
        {
            var value = new DeviceStateMessage(type, message);
            LastStateMessage = value;
            // Inserting at index 0 keeps the newest message first.
            StateMessages.Insert(0, value);
        }

        public void SetDeviceStateMessagesViewed()
        {
            // A copy is iterated while each message is marked viewed; the dependent properties are
            // raised afterwards.
            StateMessages.ToList().ForEach(x => x.Viewed = true);
            OnPropertyChanged(nameof(LastStateMessage));
            OnPropertyChanged(nameof(HasUnreadStateMessages));
        }

        private async void ShowDeviceStateMessagesDialog()
        {
            await Task.Run(() =>
            {
                ModalController.Instance.ShowDeviceStateMessagesDialog(this);
            });
        }

        private bool _visibleInUnallocatedList = true;
        
        public async Task<IResult> UploadWeaponSoundFiles()
        {
            var weapon = SelectedSlot as WeaponSlotViewModel;
            // Requires a selected weapon slot; the sounds chosen for the current weapon type are
            // sent, using the type's default value when the type is unset.
            var sounds = weapon.SoundsModel.GetSelectedSounds(weapon.WeaponType.GetValueOrDefault());
            return await _service.DeviceWriteSoundFiles(DeviceUniqueId, SelectedSlot.SlotNumber, sounds.ToArray(), ModalController.Instance);
        }

        SlotViewModel GetSensorSlotOfType(MasterType masterType)
        {
            // The search falls back to additional device slots of the matching head or vest kind
            // when no slot has that master type.
            var result = GetSlots().FirstOrDefault(x => x.MasterType == masterType);
            if (result == null)
            {
                var addDeviceType = masterType == MasterType.Head ? AdditionalDeviceType.Head : AdditionalDeviceType.Vest;
                result = GetSlots().OfType<AdditionalSlotViewModel>().FirstOrDefault(x => x.AdditionalDeviceType == addDeviceType);
            }

            return result;
        }

        #endregion

        #region private members

        /// <summary>
        /// Keyed by slot number; FillModel replaces it and Dispose sets it to null.
        /// </summary>
        private Dictionary<uint, SlotViewModel> _slots = new Dictionary<uint, SlotViewModel>();
        private object _slotsLock = new object();
        /// <summary>
        /// Returns a copy taken under the lock, so callers iterate without holding it while AddSlot
        /// or RemoveSlot change the dictionary.
        /// </summary>
        private SlotViewModel[] GetSlots()
        {
            lock (_slotsLock)
            {
                return _slots.Values.ToArray();
            };
        }

        private void AddSlot(SlotViewModel slot)
        {
            lock (_slotsLock)
            {
                // Duplicate slot numbers are ignored; weapons are also appended to Weapons, at
                // most once per slot number.
                if (_slots.ContainsKey(slot.SlotNumber))
                    return;
                _slots.Add(slot.SlotNumber, slot);
                if (slot.SlotType == LogicalSlotType.Weapon && Weapons.Count(x => x.SlotNumber == slot.SlotNumber) == 0)
                    Weapons.Add((WeaponSlotViewModel)slot);
            }

            // The Slots notification is raised on the UI thread, outside the lock.
            SyncNotifyExtension.InvokeInUIThread(() =>
            {
                OnPropertyChanged(nameof(Slots));
            });
        }

        private void RemoveSlot(SlotViewModel slot)
        {
            // The weapon is removed at once, but the dictionary entry is removed later on the UI
            // thread, so a snapshot taken in between may still contain the slot.
            if (slot.SlotType == LogicalSlotType.Weapon)
                Weapons.Remove((WeaponSlotViewModel)slot);

            SyncNotifyExtension.InvokeInUIThread(() => 
            {
                lock (_slotsLock)
                {
                    _slots.Remove(slot.SlotNumber);
                }

                OnPropertyChanged(nameof(Slots));
            });
        }

        #endregion

        internal ushort GetLocalPlayerId()
        {
            // Reads the player id currently stored on the device.
            return _playableDevice.GetCurrentPlayerId();
        }

        public async Task GetLocalGameStatistic(CancellationToken cancellationToken)
        {
            // The batch state is marked in progress, one device is requested, and the first result
            // is used; an empty reply becomes a failure with a localized message.
            _localStatisticModel.State = ObjectBatchProcessingState.InProgress;

            var result = (await _service.GetDeviceRawLocalGamesStatistic(new[] { DeviceUniqueId }, cancellationToken)).FirstOrDefault();
            _localStatisticModel.SetReadingResult((IResult)result ?? Result.GenerateFail(LocalizationHelper.GetMessageByKey("ErrDeviceNotSuitable")));
        }

    }
}
