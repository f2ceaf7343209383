/*
 * Simulates a device slot whose parameters can be reached by numeric id or by group. The
 * constructor indexes the supplied parameter array into two dictionaries, and the indexers read
 * from them. Most of these indexers are gated on the fixed protocol version field. Create
 * assembles the parameter set for a slot type, taking parameter indexes from the caller's ref
 * counter and slot numbering from a static counter. Firmware comparisons always return true and
 * the state methods do nothing.
 */
namespace ObreFen.WPF
{
    using System.Collections.Generic;
    using System.Dynamic;

    using ObreFen.Common;
    using ObreFen.Common.Extensions;
    using static ObreFen.Common.ParametersIdentity;

    public class MockSlotContract : ISlotContract
    {
        /// <summary>
        /// Fixed at LastVersion; the version-gated indexers below compare against it, so each
        /// returns data only when LastVersion equals the version it checks.
        /// </summary>
        private readonly ProtocolVersion _version = ProtocolVersion.LastVersion;
        protected Dictionary<uint, MockParameterContractBase> _parametersById = new Dictionary<uint, MockParameterContractBase>();
        protected Dictionary<uint, IParametersGroupContract> _parametersByGroup = new Dictionary<uint, IParametersGroupContract>();

        public MockSlotContract(bool isPhysicalDevice, SlotState state, uint slotNumber, byte batteryLevel, string serialNumber, sbyte rssi,
            string firmwareVersion, SlotContainerType slotType, IParameterContractBase[] parameters, string slotName)
        {
            IsPhysicalDevice = isPhysicalDevice;
            State = state;
            SlotNumber = slotNumber;
            BatteryLevel = batteryLevel;
            SerialNumber = serialNumber;
            Rssi = rssi;
            FirmwareVersion = firmwareVersion;
            SlotType = slotType;
            Parameters = parameters;
            SlotName = slotName;

            // Each parameter must derive from MockParameterContractBase or the cast throws. Ids
            // come from TypeDescr.Id, which MockParameterTypeDescription.Create sets to the
            // identity number, so looking up that number finds the parameter.
            foreach (var parameter in parameters)
            {
                // For duplicate ids the first parameter keeps the id entry, yet every duplicate is
                // still added to its group.
                if (!_parametersById.ContainsKey(parameter.TypeDescr.Id))
                {
                    _parametersById.Add(parameter.TypeDescr.Id, (MockParameterContractBase)parameter);
                }

                // A group is created the first time its value appears, one
                // MockParameterGroupContract per group value.
                if (!_parametersByGroup.ContainsKey((uint)parameter.Group))
                {
                    _parametersByGroup.Add((uint)parameter.Group, new MockParameterGroupContract(parameter.Group));
                }
                _parametersByGroup[(uint)parameter.Group].AddParameter(parameter);
            }
        }

        private static int _counter = 1;

        public static ISlotContract Create(SlotContainerType slotType, bool isPhysicalDevice, ref byte index, DeviceType deviceType, WeaponType weaponType = WeaponType.Phoenix,
            MasterType masterType = MasterType.Head, TeamValue teamColor = TeamValue.Blue, ushort playerId = 0, bool isFieldDevice = false)
        {
            var parameters = new List<IParameterContractBase>();

            // Device id defaults to 1; client slots use the weapon type value, repeater and GPIO
            // slots use the master type value, and other slot types keep 1.
            var deviceId = (byte)1;
            if (slotType == SlotContainerType.ClientSlot)
            {
                deviceId = (byte)weaponType;    
            }
            if (slotType == SlotContainerType.RepeaterSlot || slotType == SlotContainerType.GpioSlot)
            {
                deviceId = (byte)masterType;    
            }

            // Only OtherSlot gets a PlayerId. The ref index advances once per created parameter,
            // so a ClientSlot consumes 3 indexes, an OtherSlot 4 and a DigitalFlag repeater 5.
            if (slotType == SlotContainerType.OtherSlot)
            {
                parameters.Add(MockParameterContract<ushort>.Create(ref index, deviceType, ObreFen.Common.ParametersIdentity.Parameters.PlayerId, playerId, ParametersGroupContainerType.Preset));
            }
            parameters.Add(MockParameterContract<byte>.Create(ref index, deviceType, ObreFen.Common.ParametersIdentity.Parameters.DeviceID, deviceId, ParametersGroupContainerType.DeviceInfo));
            parameters.Add(MockParameterContract<byte>.Create(ref index, deviceType, ObreFen.Common.ParametersIdentity.Parameters.TeamColor, (byte)teamColor, ParametersGroupContainerType.Preset));
            
            if (slotType == SlotContainerType.RepeaterSlot && deviceType == DeviceType.DigitalFlag)
            {
                parameters.Add(MockParameterContract<byte>.Create(ref index, deviceType, ObreFen.Common.ParametersIdentity.Parameters.GameType, (byte)1, ParametersGroupContainerType.None));
                parameters.Add(MockParameterContract<byte>.Create(ref index, deviceType, ObreFen.Common.ParametersIdentity.Parameters.FlagsCount, (byte)1, ParametersGroupContainerType.None));
            }

            var slotName = isFieldDevice ? $"Field Device #{_counter}" : $"Device Name #{_counter}";
            // The name goes through StringParameterValueConverter.ConvertBack and is stored as a
            // System.Array parameter, so its description reports IsArray.
            var data = new StringParameterValueConverter().ConvertBack(slotName);
            parameters.Add(MockParameterContract<System.Array>.Create(ref index, deviceType, ObreFen.Common.ParametersIdentity.Parameters.DeviceName, data, ParametersGroupContainerType.IndividualConfiguratution));

            var state = SlotState.Ready;
            // Slot number, serial number, firmware text and slot name all read one counter value,
            // which advances only when the last argument is built; the device name above uses the
            // same number. deviceType goes only into the parameters, and the DeviceType property
            // is left unset.
            return new MockSlotContract(isPhysicalDevice, state, (uint)_counter, RandomProvider.GetPercentByte(), $"Serial Number #{_counter}", (sbyte)90,
                $"Firmware Verion #{_counter}", slotType, parameters.ToArray(), $"Slot Name #{_counter++}");
        }

        public IEnumerable<IParametersGroupContract> this[ParametersGroupContainerType group]
        {
            get
            {
                // Returns null for an unknown group or a failed version check, otherwise a
                // one-element sequence holding that group.
                if (!_parametersByGroup.ContainsKey((uint)group))
                {
                    return null;
                }

                if (_version != ProtocolVersion.V11)
                {
                    return null;
                }

                return new[] { _parametersByGroup[(uint)group] };
            }
        }

        public IParameterContractBase this[uint identity]
        {
            get
            {
                // Unknown ids yield null rather than throwing.
                if (!_parametersById.ContainsKey(identity))
                {
                    return null;
                }

                return _parametersById[identity];
            }
        }

        public IParameterContractBase this[Parameters identity]
        {
            get
            {
                // This overload reads only under V11 and the Identity overload only under V10;
                // both then use the numeric lookup.
                if (_version != ProtocolVersion.V11)
                {
                    return null;
                }

                return this[(uint)identity];
            }
        }

        public IParameterContractBase this[Identity identity]
        {
            get
            {
                if (_version != ProtocolVersion.V10)
                {
                    return null;
                }

                return this[(uint)identity];
            }
        }

        public bool IsPhysicalDevice { get; }
        public SlotState State { get; }
        public uint SlotNumber { get; }
        public byte BatteryLevel { get; }
        public string SerialNumber { get; }
        public sbyte Rssi { get; }
        public string FirmwareVersion { get; }

        public uint HardwareVersion { get; }
        public int HardwareGeneration { get; }
        public bool IsFirmwareHigher(string ddd) => true;
        public bool IsFirmwareHigher(uint minRequiredVersion) => true;
        public void SetSlotState() { }
        public void ResetConnectionState() { }

        public SlotContainerType SlotType { get; }
        public IEnumerable<IParameterContractBase> Parameters { get; }
        public string SlotName { get; }

        public DeviceType DeviceType { get; set; }

        public string GetSlotName()
        {
            return SlotName;
        }
    }
}
