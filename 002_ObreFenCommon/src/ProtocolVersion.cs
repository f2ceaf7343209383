/*
 * The device protocol versions. Each wire version has the code devices announce, the magic
 * number that opens its datagrams, the UDP port its pipeline listens on and the Bluetooth LE
 * service id of its devices; all are defined here once. Versions compare by code.
 */
using System;
using System.Linq;

namespace ObreFen.Common
{
    /// <summary>
    /// Describes each device protocol version by a numeric code plus the wire settings that go with
    /// it: a name, the magic number that opens its datagrams, a UDP port and a Bluetooth LE service
    /// id. The instances are static fields built by the private constructor, so the only other
    /// value is default(ProtocolVersion), whose code is 0 and whose name is null. Equality,
    /// hashing, ordering and every comparison operator look only at Code.
    /// </summary>
    public struct ProtocolVersion : IEquatable<ProtocolVersion>, IComparable<ProtocolVersion>
    {
        public static readonly ProtocolVersion V10 = new ProtocolVersion(100, "V10", 0x4F464E31, 47100, "6f626e31-0a00-4c00-8000-000000000000");
        public static readonly ProtocolVersion V11 = new ProtocolVersion(110, "V11", 0x4F32, 47110, "6f626e31-0b00-4c00-8000-000000000000");
        public static readonly ProtocolVersion V11_1 = new ProtocolVersion(111, "V11.1", 0x4F33, 47111, "6f626e31-0b01-4c00-8000-000000000000");
        public static readonly ProtocolVersion V11_Mobile = new ProtocolVersion(112, "V11 Mobile", 0x4F4D, 47112, "6f626e31-0b0d-4c00-8000-000000000000");
        /// <summary>Firmware protocol the UI knows of; no pipeline speaks it.</summary>
        public static readonly ProtocolVersion V11_15 = new ProtocolVersion(115, "V11.15", 0, 0, "6f626e31-0b0f-4c00-8000-000000000000");

        /// <summary>
        /// V11_15 is not in this list, so FindByCode(115) returns null.
        /// </summary>
        public static readonly ProtocolVersion[] AvailableVersions = { V10, V11, V11_1, V11_Mobile };
        public static readonly ProtocolVersion LastVersion = V11_1;

        private ProtocolVersion(uint code, string name, uint magic, int port, string bleServiceUuid)
        {
            Code = code;
            Name = name;
            Magic = magic;
            Port = port;
            // Guid.Parse throws on a malformed id, and here that would happen during type
            // initialization, so any later use of the struct would fail.
            BleServiceUuid = Guid.Parse(bleServiceUuid);
        }

        public uint Code { get; }
        public string Name { get; }
        public uint Magic { get; }
        public int Port { get; }
        public Guid BleServiceUuid { get; }

        public static ProtocolVersion? FindByCode(uint code)
        {
            // Casting to the nullable type lets FirstOrDefault return null for an unknown code
            // instead of a default struct with code 0. For example, 111 gives V11_1 and 0 gives
            // null.
            return AvailableVersions.Where(x => x.Code == code).Cast<ProtocolVersion?>().FirstOrDefault();
        }

        public static explicit operator uint(ProtocolVersion version) => version.Code;

        public bool Equals(ProtocolVersion other) => Code == other.Code;
        public override bool Equals(object obj) => obj is ProtocolVersion other && Equals(other);
        public override int GetHashCode() => (int)Code;
        /// <summary>
        /// Versions sort by code: V10 (100) &lt; V11 (110) &lt; V11_1 (111) &lt; V11_Mobile (112).
        /// </summary>
        public int CompareTo(ProtocolVersion other) => Code.CompareTo(other.Code);
        public override string ToString() => Name;

        public static bool operator ==(ProtocolVersion a, ProtocolVersion b) => a.Code == b.Code;
        public static bool operator !=(ProtocolVersion a, ProtocolVersion b) => a.Code != b.Code;
        public static bool operator <(ProtocolVersion a, ProtocolVersion b) => a.Code < b.Code;
        public static bool operator >(ProtocolVersion a, ProtocolVersion b) => a.Code > b.Code;
        public static bool operator <=(ProtocolVersion a, ProtocolVersion b) => a.Code <= b.Code;
        public static bool operator >=(ProtocolVersion a, ProtocolVersion b) => a.Code >= b.Code;
    }
}
