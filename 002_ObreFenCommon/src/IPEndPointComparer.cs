/*
 * Treats two endpoints as equal when both port and address match, and takes hash codes from the
 * endpoint's own GetHashCode.
 */
using System.Collections.Generic;
using System.Net;

namespace ObreFen.Common
{
    public class IPEndPointComparer: IEqualityComparer<IPEndPoint>
    {

        public bool Equals(IPEndPoint x, IPEndPoint y)
        {
            return x.Port == y.Port && x.Address.Equals(y.Address);
        }

        public int GetHashCode(IPEndPoint obj)
        {
            return obj.GetHashCode();
        }
    }
}
