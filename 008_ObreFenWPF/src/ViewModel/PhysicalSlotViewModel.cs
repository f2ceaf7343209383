/*
 * Shared base for physical slot view models. Battery, firmware and RSSI values come from the
 * source slot. The firmware file path for each slot is kept in FirmwarePathFinder under the key
 * Version, logical slot type, physical device type index and slot device id. The path is loaded at
 * construction and reloaded whenever FirmwarePathFinder raises ModelChanged, while a path set from
 * outside is saved back under the same key. The slot is shown only when it is not disconnected.
 */
using System;
using System.Windows;
using ObreFen.Common;
using ObreFen.WPF.Common;



namespace ObreFen.WPF.ViewModel
{
    public abstract class PhysicalSlotViewModel : SlotViewModel, IBatchItem 
    {
        public PhysicalSlotViewModel(ISlotContract slotItem) : base(slotItem)
        {
            // The index and slot type are cached because every later lookup and save uses them as
            // part of the key.
            _deviceTypeIndex = slotItem.DeviceType.GetNearestPhysicalParent().Index;
            _slotType = slotItem.GetLogicalSlotType();
            _firmwareFilePath = FirmwarePathFinder.FindForSlot(Version, _slotType, _deviceTypeIndex, _sourceSlot.GetSlotDeviceId());
            FirmwarePathFinder.ModelChanged += () =>
            {
                try
                {
                    // The flag stops the setter from saving the value it has just loaded; finally
                    // clears it even if the lookup throws.
                    _firmwareFilePathUpdating = true;
                    FirmwareFilePath = FirmwarePathFinder.FindForSlot(Version, _slotType, _deviceTypeIndex, _sourceSlot.GetSlotDeviceId());
                }
                finally
                {
                    _firmwareFilePathUpdating = false;
                }
            };
        }

        protected override uint GetCurrentFirmwareValue()
        {
            return SourceSlot.GetCurrentFirmwareValue();
        }

        public override bool HasBatteryLevel => SourceSlot.HasBatteryLevel;

        public override byte BatteryLevel => SourceSlot.BatteryLevel;

        public override string FirmwareVersion => SourceSlot.FirmwareVersion;

        public bool FirmwareFilePathSelected
        {
            get
            {
                return !string.IsNullOrWhiteSpace(FirmwareFilePath);
            }
        }

        /// <summary>
        /// True only while a reload from ModelChanged is assigning FirmwareFilePath.
        /// </summary>
        private bool _firmwareFilePathUpdating = false;
        private short _deviceTypeIndex = 0;
        private LogicalSlotType _slotType;
        private string _firmwareFilePath;
        public string FirmwareFilePath
        {
            get
            {
                return _firmwareFilePath;
            }
            set
            {
                // Both names are notified so that bindings to FirmwareFilePathSelected refresh
                // along with the path.
                SetField(ref _firmwareFilePath, value, "FirmwareFilePath", "FirmwareFilePathSelected");
                if (!_firmwareFilePathUpdating)
                {
                    FirmwarePathFinder.SaveForSlot(Version, _slotType, _deviceTypeIndex, _sourceSlot.GetSlotDeviceId(), value);
                }
            }
        }

        public override string Name
        {
            get
            {
                // For example, DeviceName "A" and FirmwareVersion "3" give "A (3)".
                return DeviceName + " (" + FirmwareVersion + ")";
            }
        }

        public override void InitBaseSlotParameters(bool resetDictionaries = false)
        {
            base.InitBaseSlotParameters(resetDictionaries);
        }

        public override void NotifyPublicPropertiesChanged()
        {
            base.NotifyPublicPropertiesChanged();
            OnPropertyChanged(nameof(FirmwareVersion));
            OnPropertyChanged(nameof(SlotName));
        }

        public override void NotifyDynamicPropertiesChanged()
        {
            base.NotifyDynamicPropertiesChanged();
            // These two values change while the device runs, so they are refreshed with the
            // dynamic properties.
            OnPropertyChanged(nameof(Rssi));
            OnPropertyChanged(nameof(BatteryLevel));
        }

        protected override Visibility GetSlotVisibility()
        {
            return SlotState != SlotState.Disconnected ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
