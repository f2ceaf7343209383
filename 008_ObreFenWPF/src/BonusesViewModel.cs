/*
 * Loads a device's five network bonus parameters through the service, maps each one to a view
 * model for the given protocol version, and exposes them as bindable properties. Loading starts in
 * the constructor and finishes asynchronously, so the properties are null until the service
 * responds. They stay null if the service is a mock. The ValueChanged event of every mapped
 * parameter goes to a handler that writes all five bonuses back to the device in one call, so
 * editing any one of them resends the whole set.
 */
using System.Net.NetworkInformation;
using System;

using ObreFen.Service;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class BonusesViewModel : BaseModalViewModel
    {
        private readonly IObreFenService _service;
        private readonly PhysicalAddress _deviceUniqueId;
        private readonly ProtocolVersion _version;

        public BonusesViewModel(PhysicalAddress deviceUniqueId, ProtocolVersion version, IObreFenService service)
        {
            _deviceUniqueId = deviceUniqueId;
            _version = version;
            _service = service;

            // With a mock service nothing is requested, and all five bonus properties stay null.
            if (_service.IsMock) return;

            // This call is not awaited, so the constructor returns before the parameters arrive;
            // the properties are assigned later, when the service call completes.
            FillParameters();
        }

        private IParameterViewModelBase<Byte> _armorBonus;
        private IParameterViewModelBase<Byte> _reloadBonus;
        private IParameterViewModelBase<Byte> _damageBonus;
        private IParameterViewModelBase<Byte> _bulletsBonus;
        private IParameterViewModelBase<Byte> _healthBonus;
        public IParameterViewModelBase<Byte> ArmorBonus
        {
            get
            {
                return _armorBonus;
            }
            set
            {
                SetField(ref _armorBonus, value, "ArmorBonus");
            }
        }

        public IParameterViewModelBase<Byte> ReloadBonus
        {
            get
            {
                return _reloadBonus;
            }
            set
            {
                SetField(ref _reloadBonus, value, "ReloadBonus");
            }
        }
        public IParameterViewModelBase<Byte> DamageBonus
        {
            get
            {
                return _damageBonus;
            }

            set
            {
                SetField(ref _damageBonus, value, "DamageBonus");
            }
        }

        public IParameterViewModelBase<Byte> BulletsBonus
        {
            get
            {
                return _bulletsBonus;
            }

            set
            {
                SetField(ref _bulletsBonus, value, "BulletsBonus");
            }
        }

        public IParameterViewModelBase<Byte> HealthBonus
        {
            get
            {
                return _healthBonus;
            }
            set
            {
                SetField(ref _healthBonus, value, "HealthBonus");
            }
        }

        private async void FillParameters()
        {
            var localResult = await _service.GetNetworkBonusParameters(_deviceUniqueId);

            if (localResult.Ok)
            {
                // If Content is not an IParameterContractBase array, parameters becomes null and
                // the load ends with no property set.
                var parameters=((localResult as ObjectResult).Content as IParameterContractBase[]);
                if (parameters == null)
                    return;

                foreach (var pmData in parameters)
                {
                    if (pmData == null)
                        continue;

                    // Map picks the view model type from the protocol version and can return null,
                    // for example when the parameter has no editor parameters; such entries are
                    // skipped.
                    var par = pmData.Map(_version);
                    if (par != null)
                    {
                        // Each as-cast yields null if the mapped view model does not have element
                        // type Byte, which leaves that property null. Identifications other than
                        // these five are not stored in any property.
                        switch (pmData.ParameterIdentification)
                        {
                            case ParameterIdentification.ArmorBonus: ArmorBonus = par as IParameterViewModelBase<Byte>; break;
                            case ParameterIdentification.ReloadWeaponBonus: ReloadBonus = par as IParameterViewModelBase<Byte>; break;
                            case ParameterIdentification.DamageBonus: DamageBonus = par as IParameterViewModelBase<Byte>; break;
                            case ParameterIdentification.BulletsBonus: BulletsBonus = par as IParameterViewModelBase<Byte>; break;
                            case ParameterIdentification.HealthBonus: HealthBonus = par as IParameterViewModelBase<Byte>; break;
                        }
                        // This subscription is made for every mapped parameter, including ones
                        // whose identification matched no case above.
                        par.ValueChanged += ViewModel_ParameterValueChanged;
                    }
                }
            }
        }

        private void ViewModel_ParameterValueChanged(IParameterContractBase obj)
        {
            SaveBonuses();
        }

        /// <summary>
        /// Sends the current values of all five properties in the fixed order Armor, Reload,
        /// Damage, Bullets, Health, whichever one changed.
        /// </summary>
        private async void SaveBonuses()
        {
            var toSave = new IParameterContractBase[] { ArmorBonus, ReloadBonus, DamageBonus, BulletsBonus, HealthBonus };
            await _service.DeviceWriteParameters(_deviceUniqueId, toSave);
        }
    }
}
