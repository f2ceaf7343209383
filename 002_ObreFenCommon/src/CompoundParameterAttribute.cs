/*
 * Declares two attributes; CompoundParameterAttribute packs a firmware version into one uint.
 */
using System;

namespace ObreFen.Common
{
    [AttributeUsage(AttributeTargets.All, Inherited = true, AllowMultiple = false)]
    public class RangeValueIgnoreAttribute : Attribute
    {
    }


    [AttributeUsage(AttributeTargets.All, Inherited = true, AllowMultiple = false)]
    public class CompoundParameterAttribute : Attribute
    {
        public uint StartFirmwareVersion { get; }

        public CompoundParameterAttribute(byte major, byte minor, byte maintenance)
        {
            // On a little-endian machine, major lands in the top byte, so 1.2.3 becomes 0x01020300
            // and versions compare in order as plain numbers.
            var bytes = new byte[] { 0, maintenance, minor, major };
            this.StartFirmwareVersion = BitConverter.ToUInt32(bytes, 0);
        }
    }
}
