/*
 * What the WPF app reads of a slot beyond its contract, worked out from the slot's own data: the
 * role it plays (the repeater is the master, a field device's repeater or GPIO slot its master; client slots are
 * weapons; wired sensors, paired head/vest devices, communication modules), its protocol version
 * (its parameters'), the index of a parameter (for a device type, else any; 0xFF when the slot
 * has none), its sub type (a weapon's type, a sensor's or additional device's kind, from the
 * DeviceID parameter, or the WeaponType parameter where the weapon has one), its hardware type,
 * its firmware as one number (1.2.3.4 is 0x01020304) and its parameter groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static ObreFen.Common.ParametersIdentity;

namespace ObreFen.Common
{
    public static class SlotContractExtension
    {
        public const byte NoParameterIndex = 0xFF;

        extension(ISlotContract slot)
        {
            public ProtocolVersion Version => slot.Parameters.FirstOrDefault()?.TypeDescr.Version ?? default(ProtocolVersion);

            public bool HasBatteryLevel => slot[Parameters.BatteryLevel] != null;
        }

        public static LogicalSlotType GetLogicalSlotType(this ISlotContract slot)
        {
            switch (slot.SlotType)
            {
                case SlotContainerType.RepeaterSlot:
                    return slot.DeviceType.IsOfPhysicalType(DeviceType.FieldDevice) ? LogicalSlotType.FieldDevice : LogicalSlotType.Master;
                case SlotContainerType.ClientSlot:
                    return LogicalSlotType.Weapon;
                case SlotContainerType.GpioSlot:
                    return slot.DeviceType.IsOfPhysicalType(DeviceType.FieldDevice) ? LogicalSlotType.FieldDevice : LogicalSlotType.Sensor;
                case SlotContainerType.PairSlot:
                    return LogicalSlotType.AdditionalDevice;
                case SlotContainerType.GsmSlot:
                case SlotContainerType.GpsSlot:
                    return LogicalSlotType.CommunicationDevice;
                default:
                    return LogicalSlotType.Unknown;
            }
        }

        public static byte IndexOfParam(this ISlotContract slot, Parameters parameter, DeviceType deviceType)
        {
            var parameters = slot.Parameters.Where(x => x.ParameterType == parameter).ToList();
            return (parameters.FirstOrDefault(x => x.DeviceType == deviceType) ?? parameters.FirstOrDefault())?.Index ?? NoParameterIndex;
        }

        public static object GetSlotDeviceId(this ISlotContract slot)
        {
            var bytes = slot[Parameters.DeviceID]?.ToBytes();
            return bytes == null || bytes.Length == 0 ? null : (object)bytes[0];
        }

        public static object GetSlotSubType(this ISlotContract slot)
        {
            var weaponType = slot[Parameters.WeaponType]?.ToBytes();
            var id = slot.GetSlotDeviceId() as byte?;
            switch (slot.GetLogicalSlotType())
            {
                case LogicalSlotType.Weapon:
                    return weaponType?.Length > 0 ? (WeaponType)weaponType[0] : (WeaponType?)id;
                case LogicalSlotType.Master:
                case LogicalSlotType.Sensor:
                    return (MasterType?)id;
                case LogicalSlotType.AdditionalDevice:
                    return (AdditionalDeviceType?)id;
                default:
                    return null;
            }
        }

        public static byte GetSlotHardwareType(this ISlotContract slot) => (byte)slot.HardwareGeneration;

        public static uint GetCurrentFirmwareValue(this ISlotContract slot)
        {
            var parts = (slot.FirmwareVersion ?? "").Split('.');
            uint value = 0;
            for (var i = 0; i < 4; i++)
            {
                value = (value << 8) | (i < parts.Length && byte.TryParse(parts[i], out var part) ? part : 0u);
            }

            return value;
        }

        /// <summary>The slot's parameter groups in group order; every source shows the slot's own parameters.</summary>
        public static IList<IParametersGroupContract> GetParametersDisplay(this ISlotContract slot, ParametersSourceType sourceType)
        {
            return Enum.GetValues<ParametersGroupContainerType>().Distinct()
                .SelectMany(x => slot[x] ?? Enumerable.Empty<IParametersGroupContract>()).Distinct().ToList();
        }
    }
}
