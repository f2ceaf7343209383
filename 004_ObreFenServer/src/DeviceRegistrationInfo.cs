/*
 * Carries what a device reports about itself when it registers: protocol version, numeric id, MAC
 * address, type, name, a GUID and a 64-bit unique id, all fixed at construction. Phones reuse the
 * same shape by mapping their own data onto these fields.
 */
using System;
using System.Net.NetworkInformation;
using ObreFen.Common;

namespace ObreFen.Server
{
    /// <summary>What a device tells about itself in its Info datagram.</summary>
    public interface IDeviceRegistrationInfo
    {
        ProtocolVersion Version { get; }
        uint DeviceId { get; }
        PhysicalAddress MacAddress { get; }
        DeviceType DeviceType { get; }
        string DeviceName { get; }
        Guid DeviceUid { get; }
        ulong UniqueId { get; }
    }

    public class DeviceRegistrationInfo : IDeviceRegistrationInfo
    {
        public DeviceRegistrationInfo(ProtocolVersion version, uint deviceId, PhysicalAddress macAddress, DeviceType deviceType, string deviceName, Guid deviceUid, ulong uniqueId)
        {
            Version = version;
            DeviceId = deviceId;
            MacAddress = macAddress;
            DeviceType = deviceType;
            DeviceName = deviceName;
            DeviceUid = deviceUid;
            UniqueId = uniqueId;
        }

        public ProtocolVersion Version { get; }
        public uint DeviceId { get; }
        public PhysicalAddress MacAddress { get; }
        public DeviceType DeviceType { get; }
        public string DeviceName { get; }
        public Guid DeviceUid { get; }
        public ulong UniqueId { get; }
    }

    /// <summary>Info of a phone: its id is a 64-bit number, given also as text.</summary>
    public class MobileDeviceRegistrationInfo : DeviceRegistrationInfo
    {
        /// <summary>
        /// The timestamp fills DeviceId and the instance id fills DeviceUid. The MAC address is the
        /// 8 bytes of uniqueId in BitConverter's machine byte order, so a phone's address is 8
        /// bytes long, not the usual 6.
        /// </summary>
        public MobileDeviceRegistrationInfo(ProtocolVersion version, uint timestamp, string mobileId, DeviceType deviceType, string deviceName, Guid instanceId, ulong uniqueId)
            : base(version, timestamp, new PhysicalAddress(BitConverter.GetBytes(uniqueId)), deviceType, deviceName, instanceId, uniqueId)
        {
            MobileId = mobileId;
        }

        public string MobileId { get; }
    }
}
