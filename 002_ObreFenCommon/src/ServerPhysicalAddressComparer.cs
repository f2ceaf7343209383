/*
 * Treats two hardware addresses as equal when their first six bytes match, for use as
 * an equality comparer in sets and dictionaries. Default hands out one shared instance, created on
 * first access.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace ObreFen.Common
{
    public class ServerPhysicalAddressComparer : IEqualityComparer<PhysicalAddress>
    {
        private static ServerPhysicalAddressComparer _default;

        public static ServerPhysicalAddressComparer Default
        {
            get
            {
                if (_default == null)
                {
                    _default = new ServerPhysicalAddressComparer();
                }

                return _default;
            }
        }

        public bool Equals(PhysicalAddress x, PhysicalAddress y)
        {
            if (x == null || y == null)
            {
                // A null on either side, including both, counts as not equal.
                return false;
            }

            var b = x.GetAddressBytes().Take(6);
            var a = y.GetAddressBytes().Take(6);

            return b.SequenceEqual(a);
        }

        public int GetHashCode(PhysicalAddress obj)
        {
            //Custom Hash function
            //http://stackoverflow.com/questions/263400/what-is-the-best-algorithm-for-an-overridden-system-object-gethashcode

            //Get first six bytes MAC without tail
            var physicalAddressBytes = obj.GetAddressBytes()
                .Take(6);

            var hash = 0;
            foreach (var bt in physicalAddressBytes)
            {
                // Multiplication binds before XOR, so each step is (hash * 31) ^ byte. For bytes
                // 01 02 the hash goes to 1, then 31 ^ 2 = 29. Overflow wraps silently.
                hash = hash * 31 ^ bt;
            }

            return hash;
        }
    }
}
