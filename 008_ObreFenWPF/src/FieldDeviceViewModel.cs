/*
 * Edits the preset of one field device in a modal dialog: which scenario (logical device type) it
 * runs, its team, its name, an event-count or owned-time parameter for that scenario, and three
 * finish-game flags. The constructor builds the scenario list from the device's nearest physical
 * parent and selects the scenario that matches the device's current game type. Selecting a
 * scenario reloads the flags from the shared finish-condition controller and swaps the parameter
 * shown. The three flag check-boxes are chained, so a stronger flag forces and locks the weaker
 * one. When the dialog closes with a positive result, Ok sends the preset to the device, and the
 * flags are stored in the controller only if the device accepts it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;
using ObreFen.Service;
using ObreFen.WPF.ViewModel;

namespace ObreFen.WPF
{
    public class FieldDeviceViewModel : BaseModalViewModel
    {
        private readonly IObreFenService _service;
        private readonly DeviceViewModel _fieldDevice;
        private readonly GameFinishConditionController _finishConditionController;
        private string _deviceName;
        private List<DeviceType> _scenarios;
        private DeviceType _selectedScenario;
        private List<TeamValue> _teamColors;
        /// <summary>
        /// The team starts as White. The SelectedScenario setter and the constructor then replace
        /// it.
        /// </summary>
        private TeamValue _selectedTeam = TeamValue.White;

        /// <summary>
        /// Owned-time parameter view models, keyed by the device type of the parameter group each
        /// was found in. FillOwnedTimeParameters fills this, but only for DigitalFlag devices.
        /// SetFieldDeviceEventParameter looks it up by the selected scenario.
        /// </summary>
        private Dictionary<DeviceType, IParameterViewModelBase> _ownedTimeParameters = new Dictionary<DeviceType, IParameterViewModelBase>();
        private bool _finishGameOnDeviceByEvent;
        private bool _finishGameOnDeviceByEventEnabled;
        private bool _finishGameByDeviceEvent;
        private bool _finishGameByDeviceEventEnabled;
        private bool _waitForSimilarDevicesToFinishGame;
        private bool _waitForSimilarDevicesToFinishGameEnabled;
        private bool _finishGameFlagsVisible;
        private bool _scenarioParameterVisible;
        private IParameterViewModelBase<byte> _eventsCountParameter;
        private IParameterViewModelBase<int> _ownedTimeParameter;
        private string _scenarioParameterLabel;

        public string DeviceName
        {
            get { return _deviceName; }
            set { SetField(ref _deviceName, value); }
        }

        public List<DeviceType> Scenarios
        {
            get { return _scenarios; }
            private set
            {
                SetField(ref _scenarios, value);
            }
        }

        public DeviceType SelectedScenario
        {
            get
            {
                return _selectedScenario;
            }
            set
            {
                // IsTeamColorAvailable is derived from the scenario, so it is notified together
                // with SelectedScenario.
                SetField(ref _selectedScenario, value, new[] { "SelectedScenario", "IsTeamColorAvailable" });
                // Changing the scenario resets the team to Red if the scenario supports team
                // colours, and to White otherwise.
                SelectedTeam = IsTeamColorAvailable ? TeamValue.Red : TeamValue.White;
                // The flags are loaded before the parameter is set up, in this order.
                // SetFieldDeviceEventParameter reads FinishGameFlagsVisible, not the flags
                // themselves.
                SetFinishGameFlags(_selectedScenario);
                SetFieldDeviceEventParameter(_selectedScenario);
            }
        }

        public bool IsTeamColorAvailable
        {
            get
            {
                return SelectedScenario.SetTeamColorAvailable;
            }
        }

        public List<TeamValue> TeamColors
        {
            get { return _teamColors; }
            private set
            {
                SetField(ref _teamColors, value);
            }
        }

        public TeamValue SelectedTeam
        {
            get
            {
                return _selectedTeam;
            }
            set
            {
                SetField(ref _selectedTeam, value);
            }
        }

        public bool FinishGameOnDeviceByEvent
        {
            get { return _finishGameOnDeviceByEvent; }
            set
            {
                SetField(ref _finishGameOnDeviceByEvent, value);
            }
        }

        public bool FinishGameOnDeviceByEventEnabled
        {
            get { return _finishGameOnDeviceByEventEnabled; }
            set
            {
                SetField(ref _finishGameOnDeviceByEventEnabled, value);
            }
        }

        public bool FinishGameByDeviceEvent
        {
            get { return _finishGameByDeviceEvent; }
            set
            {
                SetField(ref _finishGameByDeviceEvent, value);

                // Если отмечен /Отметить это игровое событие на устройстве/ то и для /Финиш игры на поле по событию/ достаточно одной метки
                FinishGameOnDeviceByEvent |= value;
                // Если не нужна такая метка то неактивируем checkbox
                FinishGameOnDeviceByEventEnabled = !value;
            }
        }

        public bool FinishGameByDeviceEventEnabled
        {
            get { return _finishGameByDeviceEventEnabled; }
            set
            {
                SetField(ref _finishGameByDeviceEventEnabled, value);
            }
        }

        /// <summary>
        /// Worked chain: checking this sets FinishGameByDeviceEvent to true. That in turn sets
        /// FinishGameOnDeviceByEvent to true, and both lower check-boxes become disabled.
        /// Unchecking it only re-enables the next check-box down. Because of the |=, a lower flag
        /// that was forced on stays checked.
        /// </summary>
        public bool WaitForSimilarDevicesToFinishGame
        {
            get { return _waitForSimilarDevicesToFinishGame; }
            set
            {
                SetField(ref _waitForSimilarDevicesToFinishGame, value);

                // Если отмечен /Финиш при зачете события на поле всеми устройствами/ то и для /Финиш игры на поле по событию/ достаточно одной метки
                FinishGameByDeviceEvent |= value;
                // Если нельзя использовать такую метку то неактивируем checkbox
                FinishGameByDeviceEventEnabled = !value;
            }
        }

        public bool WaitForSimilarDevicesToFinishGameEnabled
        {
            get { return _waitForSimilarDevicesToFinishGameEnabled; }
            set
            {
                SetField(ref _waitForSimilarDevicesToFinishGameEnabled, value);
            }
        }

        public bool FinishGameFlagsVisible
        {
            get { return _finishGameFlagsVisible; }
            set
            {
                SetField(ref _finishGameFlagsVisible, value);
            }
        }

        public bool ScenarioParameterVisible
        {
            get { return _scenarioParameterVisible; }
            set
            {
                SetField(ref _scenarioParameterVisible, value);
            }
        }

        public IParameterViewModelBase<byte> EventsCountParameter
        {
            get { return _eventsCountParameter; }
            set
            {
                SetField(ref _eventsCountParameter, value);
            }
        }

        public IParameterViewModelBase<int> OwnedTimeParameter
        {
            get { return _ownedTimeParameter; }
            set
            {
                SetField(ref _ownedTimeParameter, value);
            }
        }

        public string ScenarioParameterLabel
        {
            get
            {
                return _scenarioParameterLabel;
            }
            set
            {
                SetField(ref _scenarioParameterLabel, value);
            }
        }

        public FieldDeviceViewModel(DeviceViewModel fieldDevice, IObreFenService service, IEnumerable<TeamValue> availableTeams, GameFinishConditionController finishConditionController)
        {
            _service = service;
            _fieldDevice = fieldDevice;
            _finishConditionController = finishConditionController;
            // The device reports its game type zero-based, while scenario Index values are
            // one-based.
            byte currentScenario = _fieldDevice.GetFieldDeviceGameType();

            var physDevice = fieldDevice.DeviceType.GetNearestPhysicalParent();

            FillOwnedTimeParameters();

            // A physical type without logical devices is offered as its own single scenario.
            if (physDevice.LogicalDevices.Any())
            {
                Scenarios = physDevice.LogicalDevices.ToList();
            }
            else
            {
                Scenarios = new List<DeviceType> { physDevice };
            }
            OnPropertyChanged("Scenarios");

            // Picks the scenario whose Index is one more than the current game type. Example: game
            // type 0 selects the scenario with Index 1.
            SelectedScenario = Scenarios.FirstOrDefault(x => x.Index - 1 == currentScenario);

            TeamColors = new List<TeamValue>();
            TeamColors.AddRange(availableTeams);

            // This replaces the Red/White team chosen by the SelectedScenario setter.
            // availableTeams must not be empty, because First throws on an empty list.
            SelectedTeam = TeamColors.First();

            DeviceName = _fieldDevice.Master.SlotName;

            // The flags are visible only when the game's finish condition includes one of the two
            // field-device conditions.
            FinishGameFlagsVisible = _finishConditionController.FinishCondition.HasFlag(GameFinishConditionType.FieldDeviceCondition) ||
                                     _finishConditionController.FinishCondition.HasFlag(GameFinishConditionType.FieldDeviceConditionAll);

            // FinishGameFlagsVisible was still false when the SelectedScenario setter ran above.
            // These two calls repeat the setup so ScenarioParameterVisible uses the final
            // visibility.
            SetFinishGameFlags(SelectedScenario);
            SetFieldDeviceEventParameter(SelectedScenario);
        }

        /// <summary>
        /// Designer-only sample data with no device, service or controller. SelectedScenario is
        /// never assigned here, so the setter's lookups do not run.
        /// </summary>
        public FieldDeviceViewModel()
        {
            DeviceName = "Field Device";
            DeviceType physicalType = DeviceType.DigitalFlag;
            Scenarios = physicalType.LogicalDevices.ToList();
            TeamColors = new List<TeamValue>() { TeamValue.Choose, TeamValue.NoTeam, TeamValue.Blue, TeamValue.Yellow, TeamValue.Red };
        }

        /// <summary>
        /// Reads the stored flags for this device id and scenario. The values are assigned first
        /// and the enabled states last. This order matters: setting ExclusiveFinish or WaitAll runs
        /// the chaining setters, which disable the lower check-boxes, and the final three lines
        /// then override those enabled states with the stored read-only flags.
        /// </summary>
        private void SetFinishGameFlags(DeviceType deviceType)
        {
            var finishGameFlags = _finishConditionController.GetFinishGameDeviceEventFlag(_fieldDevice.DeviceUniqueId, deviceType);

            FinishGameOnDeviceByEvent = finishGameFlags.FinishOnDevice;
            FinishGameByDeviceEvent = finishGameFlags.ExclusiveFinish;
            WaitForSimilarDevicesToFinishGame = finishGameFlags.WaitAll;
            FinishGameOnDeviceByEventEnabled = !finishGameFlags.FinishOnDeviceReadOnly;
            FinishGameByDeviceEventEnabled = !finishGameFlags.ExclusiveFinishReadonly;
            WaitForSimilarDevicesToFinishGameEnabled = !finishGameFlags.WaitAllReadonly;
        }

        /// <summary>
        /// Does nothing for devices that are not DigitalFlag. For every other device, it takes the
        /// first OwnedTime parameter in each parameter group of the master slot. If two groups have
        /// the same device type, the later group overwrites the earlier one.
        /// </summary>
        private void FillOwnedTimeParameters()
        {
            var deviceType = _fieldDevice.DeviceType.GetNearestPhysicalParent();
            if (!_fieldDevice.DeviceType.IsOfPhysicalType(DeviceType.DigitalFlag))
            {
                return;
            }

            foreach (IParametersGroupContract parametesGroup in _fieldDevice.Master.GetParametersDisplay())
            {
                IParameterContractBase param = parametesGroup.Parameters.FirstOrDefault(x => x.ParameterIdentification == ParameterIdentification.OwnedTime);
                if (param != null)
                {
                    IParameterViewModelBase parameterViewModel = _fieldDevice.Master.GetParameterViewModel(param);
                    _ownedTimeParameters[parametesGroup.DeviceType] = parameterViewModel;
                }
            }
        }

        /// <summary>
        /// Chooses which scenario parameter to show. DF_DigitalFlag uses the FlagsCount parameter,
        /// DF_TeamBase uses DisruptionCount, and any other DigitalFlag scenario uses the cached
        /// owned-time parameter. Whichever kind is not in use is hidden. Non-DigitalFlag scenarios
        /// show no parameter at all.
        /// </summary>
        private async void SetFieldDeviceEventParameter(DeviceType deviceType)
        {
            if (!deviceType.IsOfPhysicalType(DeviceType.DigitalFlag))
            {
                ScenarioParameterVisible = false;
                return;
            }

            ScenarioParameterVisible = FinishGameFlagsVisible;

            var slotModel = _fieldDevice.Master;

            // The slot's display parameters are filled lazily. The owned-time cache is rebuilt
            // after the fill, because the constructor's earlier pass found no parameter groups to
            // read.
            if (slotModel.DisplayParametersFilled == false)
            {
                _fieldDevice.FillParametersForSlot(slotModel);
                FillOwnedTimeParameters();
            }

            if (deviceType.IsOfLogicalType(DeviceType.DF_DigitalFlag))
            {
                if (OwnedTimeParameter != null)
                {
                    OwnedTimeParameter.IsVisible = false;
                }

                EventsCountParameter = slotModel.GetParameterViewModel(_fieldDevice.IndexOfParam(ParameterIdentification.FlagsCount, slotModel.SlotNumber, deviceType)) as IParameterViewModelBase<byte>;
                // Zero is removed from the user's choices. Ok writes 0 itself when finishing on
                // this device is unchecked.
                EventsCountParameter.ExcludeValue(0);
                ScenarioParameterLabel = EventsCountParameter.GetLocalizedTitle();
                EventsCountParameter.IsVisible = true;
            }
            else if (deviceType.IsOfLogicalType(DeviceType.DF_TeamBase))
            {
                if (OwnedTimeParameter != null)
                {
                    OwnedTimeParameter.IsVisible = false;
                }

                EventsCountParameter = slotModel.GetParameterViewModel(_fieldDevice.IndexOfParam(ParameterIdentification.DisruptionCount, slotModel.SlotNumber, deviceType)) as IParameterViewModelBase<byte>;
                EventsCountParameter.ExcludeValue(0);
                ScenarioParameterLabel = EventsCountParameter.GetLocalizedTitle();
                EventsCountParameter.IsVisible = true;
            }
            else
            {
                if (EventsCountParameter != null)
                {
                    EventsCountParameter.IsVisible = false;
                }

                // The lookup uses the exact scenario type. If there is no entry, the result is
                // null.
                OwnedTimeParameter = _ownedTimeParameters.ContainsKey(deviceType) ? _ownedTimeParameters[deviceType] as IParameterViewModelBase<int> : null;
                OwnedTimeParameter.ExcludeValue(0);
                ScenarioParameterLabel = OwnedTimeParameter.GetLocalizedTitle();
                OwnedTimeParameter.IsVisible = true;
            }
        }

        /// <summary>
        /// Builds the parameter to send with the preset. Event-count scenarios send
        /// EventsCountParameter, and other DigitalFlag scenarios send OwnedTimeParameter.
        /// Non-DigitalFlag scenarios send null.
        /// </summary>
        private async void Ok()
        {
            IParameterViewModelBase eventCountModel = null;
            if (SelectedScenario.IsOfPhysicalType(DeviceType.DigitalFlag))
            {
                if (SelectedScenario.IsOfLogicalType(DeviceType.DF_DigitalFlag) ||
                        SelectedScenario.IsOfLogicalType(DeviceType.DF_TeamBase))
                {
                    // An unchecked finish-on-device flag is sent to the device as a count of 0.
                    if (FinishGameOnDeviceByEvent == false)
                    {
                        EventsCountParameter.SetValue(0);
                    }

                    eventCountModel = EventsCountParameter;
                }
                else
                {
                    if (FinishGameOnDeviceByEvent == false)
                    {
                        OwnedTimeParameter.SetValue(0);
                    }

                    eventCountModel = OwnedTimeParameter;
                }
            }

            // The scenario Index is converted back to the device's zero-based game type. Example:
            // Index 3 is sent as 2.
            var resultFlags = await _fieldDevice.SetFieldDevicePreset(DeviceName, SelectedTeam, (byte)(SelectedScenario.Index - 1), eventCountModel);

            // The finish flags are recorded in the controller only after the device has accepted
            // the preset.
            if (resultFlags.Ok == true)
            {
                _finishConditionController.SetFinishGameDeviceEventFlag(_fieldDevice.DeviceUniqueId, SelectedScenario,
                    FinishGameOnDeviceByEvent, FinishGameByDeviceEvent, WaitForSimilarDevicesToFinishGame);
            }
        }

        /// <summary>
        /// The preset is applied only when the dialog closes with a positive result. Ok is async
        /// void, so closing does not wait for the device to answer.
        /// </summary>
        protected override void BeforeClose(object commandParameter)
        {
            if (DialogResult)
            {
                Ok();
            }
        }
    }
}
