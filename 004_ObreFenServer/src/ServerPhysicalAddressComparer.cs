/*
 * Treats hardware addresses as equal when their first six bytes match, ignoring any later bytes,
 * and hashes exactly those bytes so equal addresses hash alike.
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace ObreFen.Server
{
    public class ServerPhysicalAddressComparer : System.Collections.Generic.IEqualityComparer<PhysicalAddress>
    {
        public bool Equals(PhysicalAddress x, PhysicalAddress y)
        {
            return x.GetAddressBytes().Take(6).SequenceEqual(y.GetAddressBytes().Take(6));
        }

        public int GetHashCode(PhysicalAddress obj)
        {
            var bytes = obj.GetAddressBytes().Take(6);
            var hash = 0;

            foreach (var b in bytes)
            {
                // With bytes 1 then 2: (0*31)^1 = 1, then (1*31)^2 = 29.
                hash = (hash * 31) ^ b;
            }

            return hash;
        }
    }
}
