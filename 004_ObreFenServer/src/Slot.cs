/*
 * Turns a device's binary slot listing into slot objects and gives uniform access to each slot's
 * parameters, groups and status values. ParseSlots walks the buffer, reading a 4-byte slot type
 * and building one of three private subclasses, which each read their own parameters from the same
 * buffer until the next slot begins. SlotField handles GPIO slots, SlotLegacy the other known
 * types under protocol V10, and SlotAlpha those types under newer versions. Each subclass caches
 * its common status parameters after parsing, and re-caches them when ReplaceParameters adopts
 * another slot's collections. SetSlotState, ResetConnectionState and GetSlotName then work through
 * the abstract lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using ObreFen.Common;
using ObreFen.Common.Extensions;
using ObreFen.Server.Common.Strategies;
using ObreFen.Server.Parameters;

using static ObreFen.Common.ParametersIdentity;

namespace ObreFen.Server
{
    /// <summary>
    /// Base for every slot kind; subclasses supply the parameter storage and decoding, while this
    /// class holds identity data and the state rules.
    /// </summary>
    abstract class Slot : ISlot
    {
        private readonly ProtocolVersion _version;
        public SlotContainerType SlotType { get; protected set; }
        public bool IsPhysicalDevice { get; protected set; }
        public uint SlotNumber { get; protected set; }
        public DeviceType DeviceType { get; private set; }
        public SlotState State { get; private set; }
        /// <summary>
        /// This and the next five properties call the subclass getter on every read, so they always
        /// reflect the current cached parameters.
        /// </summary>
        public byte BatteryLevel { get { return GetBatteryLevel(); } }
        public SByte Rssi { get { return GetRssi(); } }
        public string SerialNumber { get { return GetSerialNumber(); } }
        public string FirmwareVersion { get { return GetFirmwareVersion(); } }
        public UInt32 HardwareVersion { get { return GetHardwareVersion(); } }
        public Int32 HardwareGeneration { get { return GetHardwareGeneration(); } }

        /// <summary>
        /// All three identity indexers end in GetParameter and return null when the slot has no
        /// parameter with that id.
        /// </summary>
        public IParameterContractBase this[uint identity] { get { return GetParameter(identity); } }
        public IParameterContractBase this[ParametersIdentity.Parameters identity] { get { return GetParameter((uint)identity); } }
        public IParameterContractBase this[Identity identity] { get { return GetParameter((uint)identity); } }
        /// <summary>
        /// In SlotAlpha and SlotLegacy this gives a one-element array whose element may be null; in
        /// SlotField it gives null when the group is absent.
        /// </summary>
        public IEnumerable<IParametersGroupContract> this[ParametersGroupContainerType group] { get { return GetGroups(group); } }
        public IEnumerable<IParameterContractBase> Parameters { get { return GetParameters(); } }

        /// <summary>
        /// The subclass constructors call this first and only then parse the buffer, so SlotType,
        /// SlotNumber and DeviceType are set before parameters are created.
        /// </summary>
        protected Slot(SlotContainerType slotType, uint slotNumber, ProtocolVersion version, DeviceType deviceType, DeviceLog log) 
		{
            this.SlotType = slotType;
            this.SlotNumber = slotNumber;
            _version = version;
            this.DeviceType = deviceType;
		}

        /// <summary>
        /// True only when the subclass lookup finds a parameter object for this id.
        /// </summary>
        protected bool HasParameter(uint identity)
        {
            return GetParameter(identity) != null;
        }

        // Allow specific alpha parameter access to the slot implementation
        protected abstract string GetSerialNumber();
        protected abstract string GetFirmwareVersion();
        protected abstract uint GetHardwareVersion();
        protected abstract int GetHardwareGeneration();
        /// <summary>
        /// In SlotAlpha and SlotField a comparison is strictly greater, so an equal version yields
        /// false; SlotLegacy always yields false.
        /// </summary>
        public abstract bool IsFirmwareHigher(string minRequiredVersion);
        public abstract bool IsFirmwareHigher(uint minRequiredVersion);
        protected abstract SlotState GetState();
        protected abstract sbyte GetRssi();
        protected abstract byte GetBatteryLevel();
        protected abstract IParameterContractBase GetParameter(uint identity);
        protected abstract IEnumerable<IParameterContractBase> GetParameters();
        protected abstract IParametersGroupContract GetGroup(ParametersGroupContainerType identity);
        protected abstract IEnumerable<IParametersGroupContract> GetGroups(ParametersGroupContainerType identity);
        /// <summary>
        /// Lets a slot take over the parsed parameters of a freshly parsed slot of the same
        /// subclass while keeping its own identity.
        /// </summary>
        internal abstract void ReplaceParameters(ISlotContract newSlot);
        protected abstract bool HasParameters { get; }

        /// <summary>
        /// Reads slots back to back until 4 or fewer bytes remain. Each pass consumes a 4-byte slot
        /// type, and the chosen constructor consumes that slot's parameters. Slot numbers count
        /// only slots that were actually built, so with types Undefined, Client, Gpio the slots get
        /// numbers 0 and 1.
        /// </summary>
        public static List<ISlotContract> ParseSlots(ByteBuffer buff, DeviceLog log, ProtocolVersion version, DeviceType deviceType)
        {
            var list = new List<ISlotContract>();
            uint slotNum = 0;

            while (buff.UnreadLength > 4)
            {
                uint slotType = BitConverterEx.GetUInt32(buff);
                Slot slot = null;
                var type = (SlotContainerType) slotType;
                switch (type)
                {
                    // No slot is built here; only the 4 type bytes were consumed, so the next pass
                    // reads the following 4 bytes as a new slot type.
                    case SlotContainerType.UndefinedSlotType:
                        log.Debug("Undefined slot type was found: " + String.Join("", slotType));
                        break;
                    case SlotContainerType.GpioSlot:
                        slot = new SlotField(type, buff, deviceType, version, slotNum, log);
                        break;
                    case SlotContainerType.ClientSlot:
                    case SlotContainerType.RepeaterSlot:
                    case SlotContainerType.PairSlot:
                    case SlotContainerType.GsmSlot:
                    case SlotContainerType.GpsSlot:
                    case SlotContainerType.OtherSlot:
                        // Protocol V10 selects the legacy parameter layout; every other version
                        // selects the alpha layout.
                        slot = version == ProtocolVersion.V10 ? new SlotLegacy(type, buff, deviceType, version, slotNum, log) : new SlotAlpha(type, buff, deviceType, version, slotNum, log);
                        break;
                }

                // Types with no case, and undefined ones, leave slot null and are neither listed
                // nor counted.
                if (slot != null)
                {
                    list.Add(slot);
                    slotNum++;
                }
            }

            return list;
        }

        /// <summary>
        /// Slot whose parameters are grouped; keeps one parameter per id but lists every parameter
        /// under its group.
        /// </summary>
        private class SlotAlpha : Slot
        {
            #region Private fields

            private Parameter<byte> _state;
            private Parameter<byte> _batteryLevel;
            private Parameter<sbyte> _rssi;
            private ArrayParameter<byte> _serialNumber;
            private Parameter<uint> _firmwareVersion;
            private Parameter<uint> _hardwareVersion;

            #endregion

            #region Protected fields

            /// <summary>
            /// First parameter wins for a repeated id; later duplicates reach only their group.
            /// </summary>
            protected Dictionary<uint, ParameterBase> _parametersById = new Dictionary<uint, ParameterBase>();
            protected Dictionary<uint, IParametersGroupContract> _parametersByGroup = new Dictionary<uint, IParametersGroupContract>();

            #endregion

            #region Constructor

            public SlotAlpha(SlotContainerType slotType, ByteBuffer buff, DeviceType deviceType, ProtocolVersion version, uint slotNumber, DeviceLog log)
                : base(slotType, slotNumber, version, deviceType, log)
            {
                // Parameters must be parsed before the status fields below are resolved, since
                // those lookups read the dictionaries filled here.
                FillParameters(buff, version, log);
                
                // Each cached field is null when the parameter is missing or of another type, and
                // the getters fall back to defaults in that case.
                _state = this[ParametersIdentity.Parameters.SlotState] as Parameter<byte>;
                _batteryLevel = this[ParametersIdentity.Parameters.BatteryLevel] as Parameter<byte>;
                _rssi = this[ParametersIdentity.Parameters.Rssi] as Parameter<sbyte>;
                _serialNumber = this[ParametersIdentity.Parameters.SerialNumber] as ArrayParameter<byte>;
                _firmwareVersion = this[ParametersIdentity.Parameters.VersionFirmware] as Parameter<uint>;
                _hardwareVersion = this[ParametersIdentity.Parameters.VersionHardware] as Parameter<uint>;
            }

            #endregion

            #region Overrides

            protected override bool HasParameters => _parametersById.Any();

            protected override SlotState GetState()
            {
                // Only client slots decode a state from the parameter; all other slot types report
                // Unknown here.
                if (SlotType != SlotContainerType.ClientSlot)
                {
                    return SlotState.Unknown;
                }

                // Only the low six bits of the state value are kept, so 0x41 becomes 0x01.
                return (SlotState) (0x3F & _state?.Value);
            }

            protected override byte GetBatteryLevel()
            {
                // Missing parameter gives 0, as do the RSSI and hardware-version getters.
                return _batteryLevel?.Value ?? 0;
            }

            protected override string GetFirmwareVersion()
            {
                if (_firmwareVersion == null)
                    return "n/a";
                var bytes = BitConverter.GetBytes(_firmwareVersion.Value);
                return $"{bytes[3]}.{bytes[2]}.{bytes[1]}.{bytes[0]}";
            }

            protected override uint GetHardwareVersion()
            {
                return _hardwareVersion?.Value ?? 0;
            }

            protected override int GetHardwareGeneration()
            {
                if (_hardwareVersion == null)
                    return 0;
                // Generation is the third-lowest byte on little-endian hosts, e.g. 0x00050000
                // gives 5.
                var bytes = BitConverter.GetBytes(_hardwareVersion.Value);
                return bytes[2];
            }

            public override bool IsFirmwareHigher(string minRequiredVersion)
            {
                byte[] versionBytes = minRequiredVersion.Split('.').Select(x => Convert.ToByte(x)).Reverse().ToArray();
                // A string with fewer than four parts is treated as satisfied and returns true
                // without comparing.
                if (versionBytes.Length < 4)
                    return true;
                uint version = BitConverter.ToUInt32(versionBytes, 0);
                return IsFirmwareHigher(version);
            }

            public override bool IsFirmwareHigher(uint minRequiredVersion)
            {
                // Reads the cached firmware parameter directly, with no null fallback unlike the
                // other getters.
                return _firmwareVersion.Value > minRequiredVersion;
            }

            protected override sbyte GetRssi()
            {
                return _rssi?.Value ?? 0;
            }

            protected override string GetSerialNumber()
            {
                if (_serialNumber?.Value == null)
                    return "n/a";
                // Bytes are reversed so the last stored byte comes first, then rendered as hex
                // with the separator removed to give one unbroken string.
                return ((byte[])_serialNumber.Value).Reverse().ToArray().ToHexString(" ").Replace(" ", "");
            }

            public override string ToString()
            {
                // Only physical-device slots print status details; other slots print just their
                // type.
                if (IsPhysicalDevice)
                    return $"{SlotType} {State.ToString()}, battery-level: {BatteryLevel}, rssi: {Rssi}, serial-number: {SerialNumber}";
                else
                    return $"{SlotType}";
            }

            #endregion
            
            /// <summary>
            /// Builds a text listing of every group and the names of its parameters, naming them
            /// with the V10 identity enum or the newer one according to each parameter's protocol
            /// version.
            /// </summary>
            public string ParametersFullListing()
            {
                var stb = new StringBuilder();
                stb.AppendLine($"Slot  {SlotType}");
                foreach (var key in _parametersByGroup.Keys)
                {
                    stb.AppendLine("   Group " + ((ParametersGroupContainerType) key).ToString());
                    foreach (var parameter in _parametersByGroup[key].Parameters)
                    {
                        string paramName = parameter.TypeDescr.Version == ProtocolVersion.V10
                            ? ((Identity)parameter.TypeDescr.Id).ToString()
                            : ((ParametersIdentity.Parameters)parameter.TypeDescr.Id).ToString();
                        stb.AppendLine("       - " + paramName);
                    }
                }
                return stb.ToString();
            }

            /// <summary>
            /// Parses parameter records until the next slot header or until 4 or fewer bytes
            /// remain. Group headers switch the current group; every other record becomes a
            /// parameter. Any exception is logged and swallowed, so the slot keeps whatever was
            /// parsed before the failure.
            /// </summary>
            private void FillParameters(ByteBuffer buff, ProtocolVersion version, DeviceLog log)
            {
                var creator = new ParametersCreatingStrategy();
                // One leading byte of the slot body is read and discarded before the first record.
                BitConverterEx.GetByte(buff);
                ParametersGroupContainerType currentGroup = 0;
                byte paramIndex = 0;
                try
                {
                    while (!ParametersIdentity.IsSlot(buff) && buff.UnreadLength > 4)
                    {
                        // A group header is a 4-byte group id followed by one reserved byte, 5
                        // bytes in all.
                        if (ParametersIdentity.IsGroup(buff))
                        {
                            uint rawGroup = BitConverterEx.GetUInt32(buff);
                            currentGroup = (ParametersGroupContainerType)rawGroup;
                            BitConverterEx.GetByte(buff); // Reserved byte
                            // Inside this branch the comparison is always true, so the flag
                            // becomes true once a PhysicalDevices group is seen and later groups
                            // never clear it.
                            if (currentGroup == ParametersGroupContainerType.PhysicalDevices)
                                IsPhysicalDevice = rawGroup == (uint)ParametersGroupContainerType.PhysicalDevices;
                        }
                        else
                        {
                            var typeDescr = creator.CreateParameterTypeDescription(version, buff, log); 
                            // Index is the buffer position before this point divided by the
                            // parameter's original length, rounded down; position 9 with length 4
                            // gives floor(8 / 4) = 2.
                            paramIndex = (byte)Math.Floor((decimal)(buff.CurrentIndex - 1) / typeDescr.OriginalLengthInBytes);
                            // The compound attribute comes from the enum member for this id and is
                            // passed through to parameter creation.
                            var compoundAttribute = ((ParametersIdentity.Parameters)typeDescr.Id).GetAttributeOfType<CompoundParameterAttribute>();
                            ParameterBase parameter = ParameterBase.CreateParameter(typeDescr, paramIndex, currentGroup, DeviceType, IsFirmwareHigher, compoundAttribute);
                            if (!_parametersById.ContainsKey(parameter.TypeDescr.Id))
                            {
                                _parametersById.Add(parameter.TypeDescr.Id, parameter);
                            }

                            // A group object is created on first use for each group id, using the
                            // slot's own device type.
                            if (!_parametersByGroup.ContainsKey((uint)parameter.Group))
                            {
                                _parametersByGroup.Add((uint)parameter.Group, new ParametersGroup(currentGroup, DeviceType));
                            }
                            _parametersByGroup[(uint)parameter.Group].AddParameter(parameter);
                        }
                    }
                    ParametersFullListing();
                }
                catch (Exception ex)
                {
                    log.Debug("Error parsing alpha parameters: " + ex.Message);
                }
            }

            /// <summary>
            /// Unknown ids return null rather than throwing, which the indexers and HasParameter
            /// rely on.
            /// </summary>
            protected override IParameterContractBase GetParameter(uint identity)
            {
                if (!_parametersById.ContainsKey(identity))
                {
                    return null;
                }

                return _parametersById[identity];
            }

            protected override IEnumerable<IParameterContractBase> GetParameters()
            {
                return _parametersById.Values;
            }

            protected override IParametersGroupContract GetGroup(ParametersGroupContainerType identity)
            {
                var uid = (uint) identity;
                if (!_parametersByGroup.ContainsKey(uid))
                {
                    return null;
                }

                return _parametersByGroup[uid];
            }

            protected override IEnumerable<IParametersGroupContract> GetGroups(ParametersGroupContainerType identity)
            {
                // Always returns a one-element array, even when GetGroup gives null.
                IParametersGroupContract group = GetGroup(identity);
                return new[] { group };
            }

            /// <summary>
            /// A slot of another subclass is ignored. Otherwise the other slot's dictionaries are
            /// taken by reference, so both slots share them afterwards, and the cached status
            /// fields are re-resolved because they pointed at the old parameter objects.
            /// </summary>
            internal override void ReplaceParameters(ISlotContract newSlot)
            {
                var replaceSlot = newSlot as SlotAlpha;
                if (replaceSlot == null)
                    return;

                _parametersById = replaceSlot._parametersById;
                _parametersByGroup = replaceSlot._parametersByGroup;

                _state = this[ParametersIdentity.Parameters.SlotState] as Parameter<byte>;
                _batteryLevel = this[ParametersIdentity.Parameters.BatteryLevel] as Parameter<byte>;
                _rssi = this[ParametersIdentity.Parameters.Rssi] as Parameter<sbyte>;
                _serialNumber = this[ParametersIdentity.Parameters.SerialNumber] as ArrayParameter<byte>;
                _firmwareVersion = this[ParametersIdentity.Parameters.VersionFirmware] as Parameter<uint>;
                _hardwareVersion = this[ParametersIdentity.Parameters.VersionHardware] as Parameter<uint>;
            }
        }

        /// <summary>
        /// Slot for protocol V10 that stores parameters by id only; its group dictionary is never
        /// filled by parsing.
        /// </summary>
        private class SlotLegacy : Slot
        {
            #region Private fields

            private Parameter<byte> _state;
            private Parameter<byte> _batteryLevel;
            private Parameter<sbyte> _rssi;
            private ArrayParameter<byte> _serialNumber;
            /// <summary>
            /// Firmware is held as an array of ushort values instead of a packed uint.
            /// </summary>
            private ArrayParameter<ushort> _firmwareVersion;

            #endregion

            #region Protected fields

            protected Dictionary<uint, ParameterBase> _parametersById = new Dictionary<uint, ParameterBase>();
            protected Dictionary<uint, IParametersGroupContract> _parametersByGroup = new Dictionary<uint, IParametersGroupContract>();

            #endregion

            #region Constructor

            public SlotLegacy(SlotContainerType slotType, ByteBuffer buff, DeviceType deviceType, ProtocolVersion version, uint slotNumber, DeviceLog log)
                : base(slotType, slotNumber, version, deviceType, log)
            {
                FillParameters(buff, version, log);
                
                // V10 uses the legacy Identity ids, not the newer parameter ids.
                _state = this[Identity.SlotState] as Parameter<byte>;
                _batteryLevel = this[Identity.BatteryLevel] as Parameter<byte>;
                _rssi = this[Identity.Rssi] as Parameter<sbyte>;
                _serialNumber = this[Identity.SerialNumber] as ArrayParameter<byte>;
                _firmwareVersion = this[Identity.VersionFirmware] as ArrayParameter<ushort>;
            }

            #endregion
            
            #region Overrides

            protected override bool HasParameters => _parametersById.Any();

            protected override byte GetBatteryLevel()
            {
                return _batteryLevel?.Value ?? 0;
            }

            /// <summary>
            /// Elements are read in pairs, each pair concatenated and followed by a dot, so values
            /// 1, 0, 2, 5 give "10.25.".
            /// </summary>
            protected override string GetFirmwareVersion()
            {
                if (_firmwareVersion == null)
                    return "n/a";
                string version = "";
                for (int i = 0; i < _firmwareVersion.Value.Length; i += 2)
                {
                    version += $"{_firmwareVersion[i]}{_firmwareVersion[i + 1]}.";
                }
                return version;
            }

            /// <summary>
            /// Generation and hardware version are fixed values for this layout, as it carries no
            /// hardware-version parameter.
            /// </summary>
            protected override int GetHardwareGeneration()
            {
                return 1;
            }

            protected override uint GetHardwareVersion()
            {
                return 0;
            }

            /// <summary>
            /// Both comparisons always return false, so firmware checks never pass for legacy
            /// slots.
            /// </summary>
            public override bool IsFirmwareHigher(string minRequiredVersion)
            {
                return false;
            }

            public override bool IsFirmwareHigher(uint minRequiredVersion)
            {
                return false;
            }

            protected override sbyte GetRssi()
            {
                return _rssi?.Value ?? 0;
            }

            protected override string GetSerialNumber()
            {
                if (_serialNumber == null)
                    return "n/a";
                // Joins the decimal values of the elements without separators, so 1 and 23 give
                // "123".
                return string.Join("", _serialNumber.Value);
            }

            protected override SlotState GetState()
            {
                // Non-client slots report Connected here, unlike the other two subclasses, which
                // report Unknown.
                if (SlotType != SlotContainerType.ClientSlot)
                {
                    return SlotState.Connected;
                }
                return (SlotState)_state?.Value;
            }

            public override string ToString()
            {
                if (IsPhysicalDevice)
                    return $"{SlotType} {State.ToString()}, battery-level: {BatteryLevel}, rssi: {Rssi}, serial-number: {SerialNumber}";
                else
                    return $"{SlotType}";
            }
            #endregion

            /// <summary>
            /// Every record is a 4-byte prefix that is read and discarded, then a parameter
            /// description. Parsing stops at the next slot header or with 4 or fewer bytes left;
            /// exceptions are logged and swallowed.
            /// </summary>
            private void FillParameters(ByteBuffer buff, ProtocolVersion version, DeviceLog log)
            {
                var creator = new ParametersCreatingStrategy();
                // The first 4 bytes of the slot body are skipped before the records start.
                buff.SkipBytes(4);
                ParametersGroupContainerType currentGroup = 0;
                byte paramIndex = 0;
                try
                {
                    while (!ParametersIdentity.IsSlot(buff) && buff.UnreadLength > 4)
                    {
                        BitConverter.ToUInt32(buff.ReadBytes(4), 0);
                        var typeDescr = creator.CreateParameterTypeDescription(version, buff, log);
                        // Reassigned for every record, so after parsing the flag reflects only the
                        // last record's id.
                        IsPhysicalDevice = typeDescr.Id == (uint)ParametersGroupContainerType.PhysicalDevices;
                        // Same index rule as the other layouts: position before this point divided
                        // by the original length, rounded down.
                        paramIndex = (byte)Math.Floor((decimal)(buff.CurrentIndex - 1) / typeDescr.OriginalLengthInBytes);

                        ParameterBase parameter = ParameterBase.CreateParameter(typeDescr, paramIndex, currentGroup, DeviceType, IsFirmwareHigher);
                        // Dictionary.Add throws on a repeated id; the catch below then ends
                        // parsing for this slot.
                        _parametersById.Add(parameter.TypeDescr.Id, parameter);
                    }
                }
                catch (Exception ex)
                {
                    log.Debug("Error parsing legacy parameters: " + ex.Message);
                }
            }

            protected override IParameterContractBase GetParameter(uint identity)
            {
                if (!_parametersById.ContainsKey(identity))
                {
                    return null;
                }

                return _parametersById[identity];
            }

            protected override IEnumerable<IParameterContractBase> GetParameters()
            {
                return _parametersById.Values;
            }

            protected override IParametersGroupContract GetGroup(ParametersGroupContainerType identity)
            {
                var uid = (uint)identity;
                if (!_parametersByGroup.ContainsKey(uid))
                {
                    return null;
                }

                return _parametersByGroup[uid];
            }

            protected override IEnumerable<IParametersGroupContract> GetGroups(ParametersGroupContainerType identity)
            {
                IParametersGroupContract group = GetGroup(identity);
                return new[] { group };
            }

            /// <summary>
            /// Intentionally empty: legacy slots keep their first parsed parameters.
            /// </summary>
            internal override void ReplaceParameters(ISlotContract newSlot)
            {
            }
        }

        /// <summary>
        /// GPIO slot that keeps every parameter in order, allows repeated ids and groups, and can
        /// hold several logical-device groups, each with its own device type.
        /// </summary>
        private class SlotField : Slot
        {
            #region Protected fields

            /// <summary>
            /// Both lookups are built once, at the end of FillParameters, from _parameters and the
            /// collected groups.
            /// </summary>
            protected ILookup<uint, ParameterBase> _parametersById;
            protected ILookup<uint, IParametersGroupContract> _parametersByGroup;
            protected List<ParameterBase> _parameters = new List<ParameterBase>();

            #endregion

            #region Private fields

            private Parameter<byte> _state;
            private Parameter<byte> _batteryLevel;
            private Parameter<sbyte> _rssi;
            private ArrayParameter<byte> _serialNumber;
            private Parameter<uint> _firmwareVersion;
            private Parameter<uint> _hardwareVersion;

            #endregion

            #region Public constructor

            public SlotField(SlotContainerType slotType, ByteBuffer buff, DeviceType deviceType, ProtocolVersion version, uint slotNumber, DeviceLog log)
                : base(slotType, slotNumber, version, deviceType, log)
            {
                FillParameters(buff, version, log);
                
                _state = this[ParametersIdentity.Parameters.SlotState] as Parameter<byte>;
                _batteryLevel = this[ParametersIdentity.Parameters.BatteryLevel] as Parameter<byte>;
                _rssi = this[ParametersIdentity.Parameters.Rssi] as Parameter<sbyte>;
                _serialNumber = this[ParametersIdentity.Parameters.SerialNumber] as ArrayParameter<byte>;
                _firmwareVersion = this[ParametersIdentity.Parameters.VersionFirmware] as Parameter<uint>;
                _hardwareVersion = this[ParametersIdentity.Parameters.VersionHardware] as Parameter<uint>;
            }
            #endregion

            #region Overrides

            /// <summary>
            /// Based on the ordered list, which is also what GetParameters returns.
            /// </summary>
            protected override bool HasParameters => _parameters.Any();

            protected override SlotState GetState()
            {
                if (SlotType != SlotContainerType.ClientSlot)
                {
                    return SlotState.Unknown;
                }
                // Unlike SlotAlpha, the full state value is used without masking.
                return (SlotState) _state?.Value;
            }

            protected override byte GetBatteryLevel()
            {
                return _batteryLevel?.Value ?? 0;
            }

            protected override string GetFirmwareVersion()
            {
                if (_firmwareVersion == null)
                    return "n/a";
                var bytes = BitConverter.GetBytes(_firmwareVersion.Value);
                return $"{bytes[3]}.{bytes[2]}.{bytes[1]}.{bytes[0]}";
            }

            protected override uint GetHardwareVersion()
            {
                return _hardwareVersion?.Value ?? 0;
            }

            protected override int GetHardwareGeneration()
            {
                if (_hardwareVersion == null)
                    return 0;
                var bytes = BitConverter.GetBytes(_hardwareVersion.Value);
                return bytes[2];
            }

            public override bool IsFirmwareHigher(string minRequiredVersion)
            {
                byte[] versionBytes = minRequiredVersion.Split('.').Select(x => Convert.ToByte(x)).Reverse().ToArray();
                if (versionBytes.Length < 4)
                    return true;
                uint version = BitConverter.ToUInt32(versionBytes, 0);
                return IsFirmwareHigher(version);
            }

            public override bool IsFirmwareHigher(uint minRequiredVersion)
            {
                return _firmwareVersion.Value > minRequiredVersion;
            }

            protected override sbyte GetRssi()
            {
                return _rssi?.Value ?? 0;
            }

            protected override string GetSerialNumber()
            {
                if (_serialNumber == null)
                    return "n/a";
                // Decimal values of the elements joined without separators, as in SlotLegacy, not
                // the reversed hex form used by SlotAlpha.
                return string.Join("", _serialNumber.Value);
            }

            public override string ToString()
            {
                if (IsPhysicalDevice)
                    return $"{SlotType} {State.ToString()}, battery-level: {BatteryLevel}, rssi: {Rssi}, serial-number: {SerialNumber}";
                else
                    return $"{SlotType}";
            }

            #endregion

            /// <summary>
            /// Parses records into one ordered parameter list and a list of group objects, each
            /// parameter going to the group open at that moment. A group is stored only when the
            /// next group replaces it or parsing ends. Exceptions are logged and swallowed.
            /// </summary>
            private void FillParameters(ByteBuffer buff, ProtocolVersion version, DeviceLog log)
            {
                var creator = new ParametersCreatingStrategy();
                var groups = new List<IParametersGroupContract>();
                _parameters = new List<ParameterBase>();

                // One leading byte is read and discarded, as in the alpha layout.
                BitConverterEx.GetByte(buff);
                ParametersGroupContainerType currentGroup = 0;
                byte paramIndex = 0;
                // Counts LogicalDevicesCollection groups so each takes the next entry of
                // DeviceType.LogicalDevices in order.
                byte logicalDevice = 0;
                try
                {
                    IParametersGroupContract group = null;
                    while (!ParametersIdentity.IsSlot(buff) && buff.UnreadLength > 4)
                    {
                        if (ParametersIdentity.IsGroup(buff))
                        {
                            uint rawGroup = BitConverterEx.GetUInt32(buff);
                            currentGroup = (ParametersGroupContainerType)rawGroup;
                            BitConverterEx.GetByte(buff); // Reserved byte
                            if (currentGroup == ParametersGroupContainerType.PhysicalDevices)
                                IsPhysicalDevice = rawGroup == (uint)ParametersGroupContainerType.PhysicalDevices;
                            // A LogicalDevice header that follows an open LogicalDevicesCollection
                            // group doesn't start a new group, so its parameters join that
                            // collection group.
                            if (!(currentGroup == ParametersGroupContainerType.LogicalDevice && group.GroupType == ParametersGroupContainerType.LogicalDevicesCollection))
                            {
                                if (group != null)
                                    groups.Add(group);
                                var deviceType = DeviceType;
                                if (currentGroup == ParametersGroupContainerType.LogicalDevicesCollection)
                                {
                                    // The first collection group gets LogicalDevices[0], the
                                    // second [1], and so on; more collection groups than entries
                                    // make the indexer fail and stop parsing.
                                    deviceType = DeviceType.LogicalDevices[logicalDevice];
                                    logicalDevice++;
                                }

                                group = new ParametersGroup(currentGroup, deviceType);
                            }
                        }
                        else
                        {
                            var typeDescr = creator.CreateParameterTypeDescription(version, buff, log);
                            paramIndex = (byte)Math.Floor((decimal)(buff.CurrentIndex - 1) / typeDescr.OriginalLengthInBytes);
                            var compoundAttribute = ((ParametersIdentity.Parameters) typeDescr.Id).GetAttributeOfType<CompoundParameterAttribute>();
                            // Parameters take the device type of the open group, so members of a
                            // collection group use that logical device's type rather than the
                            // slot's.
                            ParameterBase parameter = ParameterBase.CreateParameter(typeDescr, paramIndex, currentGroup, group.DeviceType, IsFirmwareHigher, compoundAttribute);
                            _parameters.Add(parameter);
                            group?.AddParameter(parameter);
                        }
                    }

                    // The last open group has no following header to store it, so it is added
                    // here.
                    if (group != null)
                        groups.Add(group);
                    // Lookups keep every parameter and group, even when ids repeat; the getters
                    // below pick the first match.
                    _parametersById = _parameters.ToLookup(x => x.TypeDescr.Id);
                    _parametersByGroup = groups.ToLookup(x => (uint)x.GroupType);
                }
                catch (Exception ex)
                {
                    log.Debug("Error parsing alpha parameters: " + ex.Message);
                }
            }

            protected override IParameterContractBase GetParameter(uint identity)
            {
                // Unknown ids return null; for a repeated id the first parsed parameter wins.
                if (!_parametersById.Contains(identity))
                {
                    return null;
                }

                return _parametersById[identity].First();
            }

            protected override IEnumerable<IParameterContractBase> GetParameters()
            {
                return _parameters;
            }

            protected override IParametersGroupContract GetGroup(ParametersGroupContainerType identity)
            {
                var uid = (uint)identity;
                if (!_parametersByGroup.Contains(uid))
                {
                    return null;
                }

                return _parametersByGroup[uid].First();
            }

            /// <summary>
            /// Returns null for an absent group, whereas the other two subclasses return an array
            /// holding null.
            /// </summary>
            protected override IEnumerable<IParametersGroupContract> GetGroups(ParametersGroupContainerType identity)
            {
                var uid = (uint)identity;
                if (!_parametersByGroup.Contains(uid))
                {
                    return null;
                }
                return _parametersByGroup[uid];
            }

            /// <summary>
            /// Takes the other GPIO slot's lookups and list by reference and re-resolves the cached
            /// fields; slots of any other subclass are ignored.
            /// </summary>
            internal override void ReplaceParameters(ISlotContract newSlot)
            {
                var replaceSlot = newSlot as SlotField;
                if (replaceSlot == null)
                    return;

                _parametersById = replaceSlot._parametersById;
                _parametersByGroup = replaceSlot._parametersByGroup;
                _parameters = replaceSlot._parameters;

                _state = this[ParametersIdentity.Parameters.SlotState] as Parameter<byte>;
                _batteryLevel = this[ParametersIdentity.Parameters.BatteryLevel] as Parameter<byte>;
                _rssi = this[ParametersIdentity.Parameters.Rssi] as Parameter<sbyte>;
                _serialNumber = this[ParametersIdentity.Parameters.SerialNumber] as ArrayParameter<byte>;
                _firmwareVersion = this[ParametersIdentity.Parameters.VersionFirmware] as Parameter<uint>;
                _hardwareVersion = this[ParametersIdentity.Parameters.VersionHardware] as Parameter<uint>;
            }
        }

        /// <summary>
        /// Checks run in a fixed order: client slots decode state from their parameter; otherwise
        /// non-physical slots are DeviceAbsent; physical slots with no parameters are Unknown; the
        /// rest depend on the SlotState parameter.
        /// </summary>
        public void SetSlotState()
        {
            if (SlotType == SlotContainerType.ClientSlot)
            {
                State = GetState();
            }
            else if (!IsPhysicalDevice)
            {
                State = SlotState.DeviceAbsent;
            }
            else if (!HasParameters)
            {
                State = SlotState.Unknown;
            }
            else
            {
                // Looks up the legacy Identity.SlotState id. A missing parameter, or a value of 1,
                // gives DeviceAbsent; any other value gives Unknown.
                State = !HasParameter((uint)Identity.SlotState) ? SlotState.DeviceAbsent : (((Parameter<byte>)GetParameter((uint)Identity.SlotState)).Value == 1 ? SlotState.DeviceAbsent : SlotState.Unknown);
            }
        }

        /// <summary>
        /// For non-client slots that have a state parameter, writes a single zero byte into it,
        /// which SetSlotState then reads as Unknown instead of DeviceAbsent.
        /// </summary>
        public void ResetConnectionState()
        { 
            if (SlotType == SlotContainerType.ClientSlot || !HasParameter((uint)Identity.SlotState))
                return;
            ((Parameter<byte>)GetParameter((uint)Identity.SlotState)).SetValue(new byte[1] {0}, 1);
        }

        /// <summary>
        /// Returns an empty string when the name parameter is missing, null or has no bytes;
        /// otherwise its bytes are decoded by ToString1251.
        /// </summary>
        public string GetSlotName()
        {
            var temp = this[ParametersIdentity.Parameters.SlotName];
            if (temp == null)
                return "";
            var slotName = (ArrayParameter<byte>)temp;
            return slotName.Value == null || slotName.Value.Length == 0 ? "" : slotName.ToBytes().ToString1251();
        }

        /// <summary>
        /// Virtual hook with an empty body; none of the subclasses here override it.
        /// </summary>
        public virtual void ValidateFirmwareDependantProperties()
        {
        }
    }
}
