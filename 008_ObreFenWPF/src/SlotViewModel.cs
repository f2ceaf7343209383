/*
 * Holds a slot's editable device parameters for display and editing, plus a small timestamped
 * message type for device state. SlotViewModel wraps an ISlotContract and caches one parameter
 * view model per byte index in a dictionary guarded by _listLock. FillParameters builds the
 * display groups and that cache once, then wires dependencies and re-reads base parameters such as
 * team colour. Values are read, set, collected for saving, or copied from another compatible slot
 * through the cache. ResetParameters or UpdateSource must clear the filled flag before the groups
 * can be built again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ObreFen.Common;
using ObreFen.WPF.ViewModel;

namespace ObreFen.WPF
{
    public class DeviceStateMessage
    {
        /// <summary>
        /// The timestamp is taken from the local clock when the message is built and never changes
        /// afterwards.
        /// </summary>
        public DeviceStateMessage(DeviceStateMessageType messageType, string message)
        {
            DateTime = DateTime.Now;
            MessageType = messageType;
            Message = message;
        }

        public DateTime DateTime { get; }

        public DeviceStateMessageType MessageType { get; }

        public string Message { get; }

        /// <summary>
        /// The only mutable member, so a viewer can mark the message as seen.
        /// </summary>
        public bool Viewed { get; set; }

        /// <summary>
        /// The "T" format gives the long time pattern of the current culture, with no date part.
        /// </summary>
        public string TimeDisplay => DateTime.ToString("T");
    }

    public class SlotViewModel : BaseViewModel, IBatchItem, IDisposable
    {
        /// <summary>
        /// Keyed by the contract's parameter index; all lookups and inserts take _listLock, because
        /// callers may reach the cache from more than one thread.
        /// </summary>
        protected Dictionary<byte, IParameterViewModelBase> _slotParametersViewModelByIndex = new Dictionary<byte, IParameterViewModelBase>();

        protected List<ParametersGroupViewModel> _slotParameterGroups = new List<ParametersGroupViewModel>();

        protected ISlotContract _sourceSlot;

        protected readonly object _listLock = new object();

        /// <summary>
        /// Stays null unless the slot is a Player and the team colour parameter is already cached.
        /// </summary>
        private ParameterViewModel<byte, ObreFen.Common.TeamValue> _teamColor;

        public SlotViewModel() {}

        public SlotViewModel(ISlotContract slotItem)
        {
            _sourceSlot = slotItem;
            _slotParametersViewModelByIndex = new Dictionary<byte, IParameterViewModelBase>();
            // At this point the cache is still empty, so _teamColor stays null until
            // FillParameters runs this method again.
            InitBaseSlotParameters();
        }

        public virtual void InitBaseSlotParameters(bool resetDictionaries = false)
        {
            // Only Player slots have a team colour to bind; the index comes from the contract for
            // this device type. An absent entry gives null, which the cast passes through.
            switch (_sourceSlot.GetLogicalSlotType())
            {
                case LogicalSlotType.Player:
                    _teamColor = (ParameterViewModel<byte, TeamValue>) GetParameterViewModel(_sourceSlot.IndexOfParam(ParameterIdentification.TeamColor, DeviceType));
                    break;
            }

            NotifyPublicPropertiesChanged();
        }

        /// <summary>
        /// Replaces both collections with new instances instead of clearing them, so a list already
        /// handed out by GetDisplayParameters keeps its old contents. The cached parameters are not
        /// disposed here.
        /// </summary>
        public void ResetParameters()
        {
            lock (_listLock)
            {
                _slotParametersViewModelByIndex = new Dictionary<byte, IParameterViewModelBase>();
                _slotParameterGroups = new List<ParametersGroupViewModel>();
                DisplayParametersFilled = false;
            }
        }

        public TeamValue TeamColor
        {
            get
            {
                // Falls back to Blue while no team colour parameter is bound, for example before
                // FillParameters or on non-Player slots.
                return _teamColor == null ? TeamValue.Blue : _teamColor.Value;
            }
            set
            {
                this.SetValue(_teamColor, value);
            }
        }

        protected ISlotContract SourceSlot => _sourceSlot;

        /// <summary>
        /// Sensor, Master and FieldDevice count as sensor slots; Master and FieldDevice also count
        /// as master slots.
        /// </summary>
        public bool IsSensorSlot => SlotType == LogicalSlotType.Sensor || SlotType == LogicalSlotType.Master || SlotType == LogicalSlotType.FieldDevice;

        public bool IsMasterSlot => SlotType == LogicalSlotType.Master || SlotType == LogicalSlotType.FieldDevice;

        public bool IsPhysicalSlot => SlotType != LogicalSlotType.Player;

        public LogicalSlotType SlotType => SourceSlot?.GetLogicalSlotType() ?? RandomProvider.GetEnum<LogicalSlotType>();

        public virtual string SlotName => GetSlotTypeName();

        public virtual string DeviceName => GetSlotName();

        public uint SlotNumber => SourceSlot.SlotNumber;

        public string SerialNumber => SourceSlot.SerialNumber;

        /// <summary>
        /// Unlike IsSensorSlot, FieldDevice is left out here.
        /// </summary>
        public bool HasRssi => SlotType == LogicalSlotType.Master || SlotType == LogicalSlotType.Sensor;

        public Visibility SlotVisibility => GetSlotVisibility();

        public DeviceType DeviceType => SourceSlot.DeviceType;

        public ProtocolVersion Version => SourceSlot.Version;

        public bool DisplayParametersFilled { get; private set; }
        
        /// <summary>
        /// True for a Master slot on a Complex device, or for any slot on a Colibri device.
        /// </summary>
        public bool SupportsClearStatsCommand => (DeviceType.IsOfPhysicalType(DeviceType.Complex) && SlotType == LogicalSlotType.Master) || DeviceType.IsOfPhysicalType(DeviceType.Colibri);

        public SlotState SlotState => SourceSlot.State;

        public virtual bool HasBatteryLevel { get; } = false;

        public virtual byte BatteryLevel { get; } = 0;

        public virtual string FirmwareVersion { get; } = "";

        public byte HardwareType => _sourceSlot.GetSlotHardwareType();

        public virtual WeaponType? WeaponType { get; } = null;

        public virtual sbyte Rssi { get; } = 0;

        public virtual MasterType? MasterType { get; } = null;

        public bool HasParametersToSave => _slotParametersViewModelByIndex.Any(x => x.Value.HasChanges);

        public virtual string Name => SlotName;

        #region Parameters

        public IParameterViewModelBase[] GetParametersToSave()
        {
            // Weapon type is never returned for saving, even when it has changes.
            return _slotParametersViewModelByIndex.ToList().Where(x => x.Value.HasChanges && x.Value.ParameterIdentification != ParameterIdentification.WeaponType).Select(x => x.Value).ToArray();
        }

        /// <summary>
        /// Returns the cached instance when the index is known, so repeated calls give the same
        /// object. Otherwise it maps a new view model for the slot's protocol version and caches
        /// it.
        /// </summary>
        public IParameterViewModelBase GetParameterViewModel(IParameterContractBase parameterSource)
        {
            lock (_listLock)
            {
                if (_slotParametersViewModelByIndex.ContainsKey(parameterSource.Index))
                {
                    return _slotParametersViewModelByIndex[parameterSource.Index];
                }
                var parameter = ParametersMapper.Map(parameterSource, _sourceSlot.Version);
                if (!_slotParametersViewModelByIndex.ContainsKey(parameterSource.Index))
                {
                    _slotParametersViewModelByIndex.Add(parameterSource.Index, parameter);
                }

                return parameter;
            }
        }

        public IParameterViewModelBase GetParameterViewModel(byte parameterIndex)
        {
            lock (_listLock)
            {
                if (_slotParametersViewModelByIndex.ContainsKey(parameterIndex))
                {
                    return _slotParametersViewModelByIndex[parameterIndex];
                }

                return null;
            }
        }

        protected virtual string GetParametersGroupLabel(IParametersGroupContract group)
        {
            return "";
        }

        /// <summary>
        /// Looks up the parameter under the lock but casts outside it. Both a missing index and a
        /// type mismatch give default(T). For example, asking for int on a byte parameter returns
        /// 0, which cannot be told apart from a real zero.
        /// </summary>
        public virtual T GetParameterValue<T>(byte index)
        {
            IParameterViewModelBase parameter;
            lock (_listLock)
            {
                if (!_slotParametersViewModelByIndex.ContainsKey(index))
                {
                    var v = default(T);
                    return v;
                }

                parameter = _slotParametersViewModelByIndex[index];
            }

            var typedParmeter = parameter as IParameterViewModelBase<T>;
            if (typedParmeter == null)
            {
                return default(T);
            }

            return typedParmeter.Value;
        }

        /// <summary>
        /// Returns false when the index is unknown or T does not match the parameter's value type.
        /// Otherwise it forwards the value and reports true.
        /// </summary>
        public virtual bool SetParameterValue<T>(byte index, T value)
        {
            IParameterViewModelBase parameter;
            lock (_listLock)
            {
                if (!_slotParametersViewModelByIndex.ContainsKey(index))
                {
                    return false;
                }

                parameter = _slotParametersViewModelByIndex[index];
            }

            var typedParmeter = parameter as IParameterViewModelBase<T>;
            if (typedParmeter == null)
            {
                return false;
            }

            typedParmeter.SetValue(value);
            return true;
        }

        /// <summary>
        /// Runs only once until ResetParameters or UpdateSource clears DisplayParametersFilled.
        /// Excluded indexes and parameters the mapper cannot map are skipped.
        /// </summary>
        public virtual void FillParameters(IList<IParametersGroupContract> parameterGroups, params byte[] excludedParameters)
        {
            if (DisplayParametersFilled)
            {
                return;
            }

            foreach (var group in parameterGroups)
            {
                var modelGroup = new ParametersGroupViewModel(GetParametersGroupLabel(group), group.DeviceType);
                _slotParameterGroups.Add(modelGroup);
                foreach (var item in group.Parameters)
                {
                    if (!excludedParameters.Contains(item.Index))
                    {
                        var parameter = ParametersMapper.Map(item, _sourceSlot.Version);
                        if (parameter != null)
                        {
                            lock (_listLock)
                            {
                                // If two groups share an index, the first view model stays in the
                                // cache, but each group still shows its own mapped instance.
                                if (!_slotParametersViewModelByIndex.ContainsKey(item.Index))
                                {
                                    _slotParametersViewModelByIndex.Add(item.Index, parameter);
                                }
                            }

                            modelGroup.AddParameter(parameter);
                        }                        
                    }
                }
            }

            // Dependencies are added before the team colour is re-bound, and the filled flag is
            // set last.
            AddParametersDependencies();
            InitBaseSlotParameters();
            DisplayParametersFilled = true;
        }

        public List<ParametersGroupViewModel> GetDisplayParameters()
        {
            // Returns the live list, not a copy; UpdateSource clears this same instance.
            return _slotParameterGroups;
        }
        #endregion

        protected virtual uint GetCurrentFirmwareValue()
        {
            return 0;
        }

        protected virtual Visibility GetSlotVisibility()
        {
            if (IsInActiveState())
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public bool IsInActiveState()
        {
            // None and Ready count as active; any other state collapses the slot in
            // GetSlotVisibility.
            return SlotState == SlotState.None || SlotState == SlotState.Ready;
        }

        public virtual void NotifySlotVisibilityChanged()
        {
            OnPropertyChanged("SlotVisibility");
            OnPropertyChanged("Rssi");
            OnPropertyChanged("BatteryLevel");
            OnPropertyChanged("SlotName");
            OnPropertyChanged("DeviceName");
        }

        public virtual void NotifyPublicPropertiesChanged()
        {
            OnPropertyChanged("SlotState");
            OnPropertyChanged("DeviceName");
            OnPropertyChanged("SlotVisibility");
            OnPropertyChanged("TeamColor");
            OnPropertyChanged("SlotName");
        }

        public virtual void NotifyDynamicPropertiesChanged()
        {
        }

        protected virtual string GetSlotTypeName()
        {
            return LocalizationHelper.GetEnumDescription(SlotType);
        }

        protected virtual string GetSlotName()
        {
            return SourceSlot.GetSlotName();
        }

        public override string ToString()
        {
            return SourceSlot.ToString();
        }

        protected virtual void AddParametersDependencies()
        {
        }

        #region IBatchItem

        /// <summary>
        /// Uses the General action, so only the slot-type match is checked, not protocol version or
        /// hardware type. Returns false if any single write fails, but keeps copying the rest.
        /// </summary>
        public bool CopyParametersFromSlot(SlotViewModel slotModel, params byte[] excludedParametersIndexes)
        {
            if (!IsCompatibleForOperation(SlotActionType.General, slotModel))
            {
                return false;
            }

            Dictionary<byte, IParameterViewModelBase> parametersDictionary;
            lock (slotModel._listLock)
            {
                // Takes a snapshot under the source slot's lock, so the loop never holds both
                // slots' locks at once.
                parametersDictionary = new Dictionary<byte, IParameterViewModelBase>(slotModel._slotParametersViewModelByIndex);
            }

            var result = true;

            foreach (var parameter in parametersDictionary)
            {
                if (parameter.Value.TypeDescr.IsWritable && !excludedParametersIndexes.Contains(parameter.Value.Index))
                {
                    var destinationParameter = GetParameter(parameter.Value.Index);
                    // A parameter missing on this slot is skipped and does not count as a failure.
                    if (destinationParameter != null)
                    {
                        if (!destinationParameter.SetValueFromSource(parameter.Value))
                        {
                            result = false;
                            // Breaks into an attached debugger on a failed write; without a
                            // debugger it only records the failure.
                            if (System.Diagnostics.Debugger.IsAttached)
                            {
                                System.Diagnostics.Debugger.Break();
                            }
                        }
                    }
                }
            }

            return result;
        }

        protected virtual IParameterViewModelBase GetParameter(byte index)
        {
            lock (_listLock)
            {
                return _slotParametersViewModelByIndex.ContainsKey(index) ? _slotParametersViewModelByIndex[index] : null;
            }
        }

        public bool HasParameter(ParameterIdentification parameterIdentification)
        {
            lock (_listLock)
            {
                // The identification is resolved to a byte index for this device type before the
                // cache is checked.
                var index = SourceSlot.IndexOfParam(parameterIdentification, DeviceType);
                return _slotParametersViewModelByIndex.ContainsKey(index);
            }
        }

        /// <summary>
        /// Disposes every cached parameter view model. The collections themselves are kept.
        /// </summary>
        public override void Dispose()
        {
            foreach (var parameter in _slotParametersViewModelByIndex.Values)
            {
                parameter.Dispose();
            }
        }

        /// <summary>
        /// Rebinds an existing view model to a fresh contract without remapping it. Unknown indexes
        /// are ignored.
        /// </summary>
        internal void UpdateParameterSource(IParameterContractBase item)
        {
            IParameterViewModelBase parameter;
            lock (_listLock)
            {
                parameter = _slotParametersViewModelByIndex.ContainsKey(item.Index) ? _slotParametersViewModelByIndex[item.Index] : null;
            }

            if (parameter != null)
            {
                parameter.SetSource(item);
            }
        }
        #endregion

        internal IList<IParametersGroupContract> GetParametersDisplay()
        {
            return _sourceSlot.GetParametersDisplay(ParametersSourceType.Local);
        }

        /// <summary>
        /// Checks run in this order: slot-type match, then General returns early, then equal
        /// protocol version, then equal hardware type.
        /// </summary>
        public bool IsCompatibleForOperation(SlotActionType action, SlotViewModel model)
        {
            if (!Common.AllowedSlotTypeList.IsMatch(model, this))
            {
                return false;
            }

            if (action == SlotActionType.General)
            {
                return true;
            }

            if ((Version != model.Version))
            {
                return false;
            }

            if (model.SourceSlot.GetSlotHardwareType() != SourceSlot.GetSlotHardwareType())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike ResetParameters, this clears the existing collections in place, so lists already
        /// handed out become empty. The removed parameters are not disposed.
        /// </summary>
        public void UpdateSource(ISlotContract newSource)
        {
            lock (_listLock)
            {
                _sourceSlot = newSource;
                _slotParametersViewModelByIndex.Clear();
                _slotParameterGroups.Clear();
                DisplayParametersFilled = false;
            }
        }
    }
}
