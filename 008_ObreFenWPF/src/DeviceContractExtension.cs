/*
 * What the device views read of a back-end device through its slots: the index of a parameter in
 * a slot (0xFF when the slot or parameter is absent), a slot's parameter groups, and whether it is
 * an ObreFen (protocol V1.1) game device rather than a V1.0, phone or Bluetooth one.
 */
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public static class DeviceContractExtension
    {
        public static bool IsObrefenDevice(this IDeviceContract device) => device is IPlayableDeviceContract && !device.IsLegacyDevice;

        public static byte IndexOfParam(this IPlayableDeviceContract device, ParameterIdentification parameter, uint slotNumber, DeviceType deviceType = null)
        {
            return device.Slots.FirstOrDefault(x => x.SlotNumber == slotNumber)?.IndexOfParam(parameter, deviceType) ?? SlotContractExtension.NoParameterIndex;
        }

        public static IList<IParametersGroupContract> GetSlotParametersDisplay(this IPlayableDeviceContract device, uint slotNumber, ParametersSourceType sourceType)
        {
            return device.Slots.FirstOrDefault(x => x.SlotNumber == slotNumber)?.GetParametersDisplay(sourceType) ?? new List<IParametersGroupContract>();
        }
    }
}
