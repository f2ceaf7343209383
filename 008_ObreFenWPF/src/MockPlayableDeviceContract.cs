/*
 * Stands in for a playable device with a fixed set of slots, so device lists can be shown without
 * hardware. Create and CreateFieldDevice build the slot list through MockSlotContract.Create and
 * wrap it in a new instance. Both share the static name counter and slot index, so numbering
 * continues across every device made in the process. Most interface members return constants or do
 * nothing: assignment calls report success and queries give fixed answers.
 */
using ObreFen.Common;
using ObreFen.Common.Log;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace ObreFen.WPF
{
    public class MockPlayableDeviceContract : IPlayableDeviceContract, IDevice
    {
        public MockPlayableDeviceContract(IEnumerable<ISlotContract> slots, string deviceName, PhysicalAddress macAddress,
            DeviceConnectionType connectionType, ProtocolVersion version, DeviceType type, bool isInitialized)
        {
            // The state is picked at random from Ready, Pending and Game once per instance. It
            // stays fixed afterwards, since the property has no setter.
            var states = new[] { DeviceStateEnum.Ready, DeviceStateEnum.Pending, DeviceStateEnum.Game };
            DeviceState = RandomProvider.GetRandomItemFromList(states);
            Slots = slots;
            DeviceName = deviceName;
            MacAddress = macAddress;
            ConnectionType = connectionType;
            Version = version;
            Type = type;
            IsInitialized = isInitialized;
        }

        public DeviceStateEnum DeviceState { get; }

        public IEnumerable<ISlotContract> Slots { get; }

        public string DeviceName { get; set; }

        public string Name => DeviceName;

        public PhysicalAddress MacAddress { get; }

        public DeviceConnectionType ConnectionType { get; set; }

        public ProtocolVersion Version { get; }

        public DeviceType Type { get; }

        public bool IsEmulated => false;

        public bool IsInitialized { get; }

        public int PlayerId { get; }

        /// <summary>
        /// Reads and writes DeviceName, so Name, DeviceName and DevicePlayerName always show the
        /// same text.
        /// </summary>
        public string DevicePlayerName
        {
            get { return DeviceName; }
            set { DeviceName = value; }
        }

        /// <summary>
        /// Each read returns a fresh empty assignment from MockPlayerAssignment.Empty, so a
        /// nickname set on it is not kept.
        /// </summary>
        public IPlayerAssignment Player => MockPlayerAssignment.Empty;

        public bool HasAssignment { get; set; }

        public bool HasAssignmentToMobilePlayer { get; set; }

        public bool IsLegacyDevice => false;

        public ILog DeviceLog => null;

        public event System.Action<IDeviceUpdateArguments> DeviceUpdated;

        public event System.Action<IPlayerAssignment> PlayerDataChanged;

        public bool IsUnderServerControl => false;

        /// <summary>
        /// Returns the first slot: the repeater slot for devices from Create, the only slot for
        /// field devices, and null when there are no slots.
        /// </summary>
        public ISlotContract Master => System.Linq.Enumerable.FirstOrDefault(Slots);


        public static MockPlayableDeviceContract Create(ushort playerId, DeviceType deviceType, TeamValue teamColor, WeaponType firstWeaponType,
            WeaponType? secondWeaponType = null)
        {
            // Slots are added in a fixed order: repeater, GPIO, an other slot that alone carries
            // the given team and player id, and then one client slot per weapon. _index is passed
            // by reference, so whatever MockSlotContract.Create does to it carries over to the
            // next slot and the next device.
            var slots = new List<ISlotContract>();
            slots.Add(MockSlotContract.Create(ParametersIdentity.SlotContainerType.RepeaterSlot, true, ref _index, deviceType, WeaponType.Phoenix, MasterType.Head, TeamValue.Blue, 0));
            slots.Add(MockSlotContract.Create(ParametersIdentity.SlotContainerType.GpioSlot, true, ref _index, deviceType, WeaponType.Phoenix, MasterType.Vest, TeamValue.Blue, 0));
            slots.Add(MockSlotContract.Create(ParametersIdentity.SlotContainerType.OtherSlot, false, ref _index, deviceType, WeaponType.Phoenix, MasterType.Head, teamColor, playerId));
            slots.Add(MockSlotContract.Create(ParametersIdentity.SlotContainerType.ClientSlot, true, ref _index, deviceType, firstWeaponType, MasterType.Head, TeamValue.Blue, 0));
            if (secondWeaponType != null)
            {
                slots.Add(MockSlotContract.Create(ParametersIdentity.SlotContainerType.ClientSlot, true, ref _index, deviceType, secondWeaponType.Value, MasterType.Head, TeamValue.Blue, 0));
            }
            // The device is typed Complex whatever deviceType is; deviceType only reaches the
            // slots. _counter++ uses the value before incrementing, so the first device is named
            // Device #1.
            return new MockPlayableDeviceContract(slots, $"Device #{_counter++}", RandomProvider.GetRandomWifiMacAddress(),
                DeviceConnectionType.Wifi, ProtocolVersion.LastVersion, DeviceType.Complex, true);
        }

        public static IPlayableDeviceContract CreateFieldDevice(DeviceType deviceType)
        {
            var slots = new List<ISlotContract>();
            // Field devices get one repeater slot with the extra final flag set. They share the
            // numbering counter with Create, so a field device made right after Device #1 is Field
            // device #2.
            slots.Add(MockSlotContract.Create(ParametersIdentity.SlotContainerType.RepeaterSlot, true, ref _index, deviceType, WeaponType.Phoenix, MasterType.Head, TeamValue.Blue, 0, true));
            return new MockPlayableDeviceContract(slots, $"Field device #{_counter++}", RandomProvider.GetRandomWifiMacAddress(),
                DeviceConnectionType.Wifi, ProtocolVersion.LastVersion, deviceType, true);
        }

        private static int _counter = 1;

        private static byte _index;

        public IPlayableDeviceContract AsPlayableDevice()
        {
            return this;
        }

        public bool AssignPlayer(IPlayerAssignment player)
        {
            return true;
        }

        public List<IDeviceContract> GetCopies(int count)
        {
            return new List<IDeviceContract>();
        }

        public TeamValue GetCurrentTeam()
        {
            return TeamValue.Blue;
        }

        public ushort GetCurrentPlayerId()
        {
            return 1;
        }

        public string GetFirmwareInfo()
        {
            return "Demo Firmware Info";
        }

        public bool IsAssignedToMobilePlayer(ulong mobilePlayerId)
        {
            return false;
        }

        public void Log(string message, LogMessageType type)
        {
        }

        public void Reset()
        {
        }

        public bool ResetPlayerAssignment(bool forced)
        {
            return true;
        }

        public void Dispose()
        {
        }
    }
}
