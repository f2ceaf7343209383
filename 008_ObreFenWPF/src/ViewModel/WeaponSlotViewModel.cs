/*
 * Presents one weapon slot of a device. It pulls the weapon type parameter out of the slot's
 * parameter groups and hooks its changes, so choosing a type loads preset values from the service.
 * It also links pairs of parameters so that editing one keeps the other consistent. The slot's
 * protocol version decides where the weapon type parameter is found, and Dispose removes the hook
 * that FillParameters adds.
 */
using System.Net.NetworkInformation;
using ObreFen.Common;
using ObreFen.Service;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace ObreFen.WPF.ViewModel
{
    public class WeaponSlotViewModel : PhysicalSlotViewModel
    {
        private readonly WeaponSoundViewModel _soundsModel;
        private readonly IObreFenService _service;
        private readonly PhysicalAddress _deviceId;

        private ParameterViewModel<byte, WeaponType> _weaponTypeParam;
        private bool _soundsTabSelected;
        private bool _hasWeaponTypeChanges;
        /// <summary>
        /// Reinterprets the base HardwareType as a weapon hardware type.
        /// </summary>
        private WeaponHardwareType _weaponHardwareType => (WeaponHardwareType)this.HardwareType;

        public RelayCommand FindDeviceCommand { get; set; }

        public WeaponSlotViewModel(ISlotContract slotItem,
                                   PhysicalAddress deviceId,
                                   IObreFenService service,
                                   IProgressNotifyModel progressModel) : base(slotItem)
        {
            this._soundsModel = new WeaponSoundViewModel();
            this._service = service;
            this._deviceId = deviceId;

            this.FindDeviceCommand = new RelayCommand(this.FindDevice);

            // This self-subscription re-raises SlotName whenever WeaponType is announced, so views
            // bound to the name refresh along with it.
            this.PropertyChanged += this.WeaponSlotViewModel_PropertyChanged;
        }

        private void WeaponSlotViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.WeaponType))
            {
                this.OnPropertyChanged(nameof(this.SlotName));
            }
        }

        public WeaponSoundViewModel SoundsModel => this._soundsModel;

        public ParameterViewModel<byte, WeaponType> WeaponTypeParam
        {
            get
            {
                return this._weaponTypeParam;
            }
            set
            {
                this.SetField(ref this._weaponTypeParam, value);
            }
        }

        /// <summary>
        /// Read from the source slot's subtype on each access, so a change must be announced
        /// through NotifyPublicPropertiesChanged.
        /// </summary>
        public override WeaponType? WeaponType => (WeaponType?)this.SourceSlot.GetSlotSubType();

        public int HardwareGeneration => this.SourceSlot.HardwareGeneration;

        public bool SoundsTabSelected
        {
            get
            {
                return this._soundsTabSelected;
            }
            set
            {
                this.SetField(ref this._soundsTabSelected, value);
            }
        }
        public bool HasWeaponTypeChanges
        {
            get
            {
                return this._hasWeaponTypeChanges;
            }
            set
            {
                this.SetField(ref this._hasWeaponTypeChanges, value);
            }
        }

        /// <summary>
        /// After the base rebuilds its parameters, re-announces public properties so bindings read
        /// fresh values.
        /// </summary>
        public override void InitBaseSlotParameters(bool resetDictionaries = false)
        {
            base.InitBaseSlotParameters(resetDictionaries);

            this.NotifyPublicPropertiesChanged();
        }

        public override void FillParameters(IList<IParametersGroupContract> parameterGroups, params byte[] excludedParameters)
        {
            // Copied to a list so FillWeaponTypeParameter can append the weapon type index before
            // the base sees the exclusions.
            var exc = excludedParameters.ToList();

            // The handler is detached from the old parameter before it is replaced and attached to
            // the new one afterwards. A refill therefore leaves exactly one subscription and none
            // on the replaced parameter.
            if (this.WeaponTypeParam != null)
            {
                this.WeaponTypeParam.ValueChanged -= this.WeaponTypeParameterValueChanged;
            }

            this.FillWeaponTypeParameter(parameterGroups, ref exc);

            if (this.WeaponTypeParam != null)
            {
                this.WeaponTypeParam.ValueChanged += this.WeaponTypeParameterValueChanged;
            }

            // The base receives the exclusion list, including the weapon type index when one was
            // found.
            base.FillParameters(parameterGroups, exc.ToArray());
        }

        private void FillWeaponTypeParameter(IList<IParametersGroupContract> parameterGroups, ref List<byte> excluded)
        {
            // Before V11_15, the weapon type comes from the DeviceID parameter of the DeviceInfo
            // group. From V11_15 on, it comes from the WeaponType parameter of the first group.
            if (this._sourceSlot.Version < ProtocolVersion.V11_15)
            {
                // Without a DeviceInfo group nothing is set, and WeaponTypeParam keeps its
                // previous value.
                if (parameterGroups.Count(x => x.GroupType == SlotParametersGroupType.DeviceInfo) > 0)
                {
                    var param = parameterGroups
                        .First(x => x.GroupType == SlotParametersGroupType.DeviceInfo)
                        .Parameters.FirstOrDefault(x => x.Index == this._sourceSlot.IndexOfParam(ParameterIdentification.DeviceID, this.DeviceType));

                    var mappedParam = ParametersMapper.Map(param, this._sourceSlot.Version);

                    // The cast requires the mapper to return a byte-backed WeaponType parameter
                    // for this index; any other type throws InvalidCastException.
                    this.WeaponTypeParam = (ParameterViewModel<byte, WeaponType>)mappedParam;

                    // Registers the mapped parameter by index only when the key is absent. An
                    // entry from an earlier fill is kept, and Add cannot throw on a duplicate key.
                    if (!this._slotParametersViewModelByIndex.ContainsKey(param.Index))
                    {
                        this._slotParametersViewModelByIndex.Add(param.Index, mappedParam);
                    }
                    excluded.Add(param.Index);
                }
            }
            else
            {
                // For Pulsar hardware the lookup is skipped, and WeaponTypeParam stays as it was.
                if (this._weaponHardwareType == WeaponHardwareType.Pulsar)
                {
                    return;
                }
                var param = parameterGroups
                    .First().Parameters
                    .FirstOrDefault(x => x.Index == this._sourceSlot.IndexOfParam(ParameterIdentification.WeaponType, this.DeviceType));

                // A slot without this parameter leaves WeaponTypeParam unchanged and adds no
                // exclusion.
                if (param != null)
                {
                    var mappedParam = ParametersMapper.Map(param, this._sourceSlot.Version);

                    this.WeaponTypeParam = (ParameterViewModel<byte, WeaponType>)mappedParam;

                    if (!this._slotParametersViewModelByIndex.ContainsKey(param.Index))
                    {
                        this._slotParametersViewModelByIndex.Add(param.Index, mappedParam);
                    }

                    excluded.Add(param.Index);
                }
            }
        }

        /// <summary>
        /// WeaponType is raised before the base notifications; through the PropertyChanged handler,
        /// this also raises SlotName.
        /// </summary>
        public override void NotifyPublicPropertiesChanged()
        {
            this.OnPropertyChanged(nameof(this.WeaponType));

            base.NotifyPublicPropertiesChanged();
        }

        /// <summary>
        /// Uses the enum description of the current weapon type.
        /// </summary>
        protected override string GetSlotTypeName() { return this.WeaponType.GetEnumDescription(); }

        public async void FindDevice(object obj)
        {
            // Asks the service to locate the weapon in this slot of the device given at
            // construction.
            await this._service.DeviceFindWeapon(this._deviceId, this.SlotNumber);
        }

        protected override void AddParametersDependencies()
        {
            // Keeps closed-space IR power at or below opened-space power: each parameter gets a
            // handler that clamps it when the other one is its source.
            if ((this.HasParameter(ParameterIdentification.IRPowerClosedSpace) && (this.HasParameter(ParameterIdentification.IRPowerOpenedSpace))))
            {
                var closed = this.GetParameter(this.SourceSlot.IndexOfParam(ParameterIdentification.IRPowerClosedSpace, this.DeviceType));
                var opened = this.GetParameter(this.SourceSlot.IndexOfParam(ParameterIdentification.IRPowerOpenedSpace, this.DeviceType));

                // Example: with opened at 5, setting closed to 8 puts closed back to 5.
                var closedSpaceIRPowerDependency = new DependencyHandler(
                    (sender, target, sources) =>
                    {
                        var openedValue = (sources.First() as IParameterViewModelBase<byte>).Value;
                        var closedValue = (target as IParameterViewModelBase<byte>).Value;
                        if (closedValue > openedValue)
                            (target as IParameterViewModelBase<byte>).SetValue(openedValue);
                    });
                new ParameterValueDependency(closed, closedSpaceIRPowerDependency, opened);

                // Example: with closed at 5, setting opened to 3 raises opened to 5.
                var openedSpaceIRPowerDependency = new DependencyHandler(
                    (sender, target, sources) =>
                    {
                        var closedValue = (sources.First() as IParameterViewModelBase<byte>).Value;
                        var openedValue = (target as IParameterViewModelBase<byte>).Value;
                        if (openedValue < closedValue)
                            (target as IParameterViewModelBase<byte>).SetValue(closedValue);
                    });
                new ParameterValueDependency(opened, openedSpaceIRPowerDependency, closed);
            }

            // From V11_15 on, cartridges times bullets per cartridge is capped at 999, and
            // whichever value is the target gets reduced.
            if (this.Version >= ProtocolVersion.V11_15)
            {
                if (this.HasParameter(ParameterIdentification.BulletsInCartridgeCount) && this.HasParameter(ParameterIdentification.CartridgesCount))
                {
                    var bulletsCount = this.GetParameter(this.SourceSlot.IndexOfParam(ParameterIdentification.BulletsInCartridgeCount, this.DeviceType));
                    var cartridgesCount = this.GetParameter(this.SourceSlot.IndexOfParam(ParameterIdentification.CartridgesCount, this.DeviceType));

                    var bulletsCountDependency = new DependencyHandler(
                        (sender, target, sources) =>
                        {
                            // Example: 10 cartridges and 150 bullets give 1500, which is above
                            // 999, so bullets become 999 / 10 = 99 after integer division.
                            var cartridgesValue = (byte)(sources.First().GetValue());
                            var bulletsValue = (byte)(target.GetValue());
                            if (cartridgesValue * bulletsValue > 999)
                            {
                                byte actualBulletsValue = (byte)(999 / cartridgesValue);                                (target as IParameterViewModelBase<byte>).SetValue(actualBulletsValue);
                            }
                        });
                    new ParameterValueDependency(bulletsCount, bulletsCountDependency, cartridgesCount);

                    var cartridgesCountDependency = new DependencyHandler(
                        (sender, target, sources) =>
                        {
                            var bulletsValue = (byte)(sources.First().GetValue());
                            // Example: 50 bullets and 30 cartridges give 1500, so cartridges
                            // become 999 / 50 = 19.
                            if ((byte)(target.GetValue()) * bulletsValue > 999)
                            {
                                byte actualCartridgesValue = (byte)(999 / bulletsValue);
                                (target as IParameterViewModelBase<byte>).SetValue(actualCartridgesValue);
                            }
                        });
                    new ParameterValueDependency(cartridgesCount, cartridgesCountDependency, bulletsCount);
                }
            }
        }

        /// <summary>
        /// Records whether the weapon type differs from its source, then applies the preset for the
        /// chosen type.
        /// </summary>
        private void WeaponTypeParameterValueChanged(IParameterContractBase obj)
        {
            var parameterViewModel = obj as IParameterViewModelBase;

            this.HasWeaponTypeChanges = parameterViewModel.HasChanges;

            this.SetWeaponPresetParameters(parameterViewModel);
        }

        private void SetWeaponPresetParameters(IParameterContractBase param)
        {
            var weaponType = (param as IParameterViewModelBase<WeaponType>).Value;

            // Values above 19 are sent to the service as Unknown.
            if ((byte)weaponType > 19)
                weaponType = ObreFen.Common.WeaponType.Unknown;

            // Waits synchronously for the service call, which runs on the thread pool, so the
            // preset is applied before this handler returns.
            var serverResult = Task.Run(async () => await this._service.GetCustomWeaponDataByType(weaponType)).Result;

            // Each preset value is mapped by its identification to this slot's parameter index.
            // Identifications with no view model in this slot are skipped.
            foreach (var parameter in serverResult.Parameters)
            {
                var index = this.SourceSlot.IndexOfParam(parameter.ParameterIdentification, this.DeviceType);
                var viewModelParam = this.GetParameterViewModel(index);

                if (viewModelParam == null)
                    continue;

                viewModelParam.SetValueFromSource(parameter);
            }
        }

        /// <summary>
        /// Detaches the weapon type handler before the base disposes.
        /// </summary>
        public override void Dispose()
        {
            if (this.WeaponTypeParam != null)
            {
                this.WeaponTypeParam.ValueChanged -= this.WeaponTypeParameterValueChanged;
            }

            base.Dispose();
        }
    }
}
