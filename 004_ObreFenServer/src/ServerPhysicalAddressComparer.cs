using System.Linq;
using System.Net.NetworkInformation;

namespace ObreFen.Server
{
    public class ServerPhysicalAddressComparer : System.Collections.Generic.IEqualityComparer<PhysicalAddress>
    {
        public bool Equals(PhysicalAddress x, PhysicalAddress y)
        {
            var hashX = this.GetHashCode(x);
            var hashY = this.GetHashCode(y);
            return hashX == hashY;
        }

        public int GetHashCode(PhysicalAddress obj)
        {
            var bytes = obj.GetAddressBytes().Take(6);
            var hash = 0;

            foreach (var b in bytes)
            {
                hash = (hash * 31) ^ b;
            }

            return hash;
        }
    }
}
