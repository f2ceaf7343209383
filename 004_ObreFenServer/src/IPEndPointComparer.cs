/*
 * Treats two network endpoints as equal when both port and address match, so they can key sets or
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Net;


namespace ObreFen.Server
{
    public class IPEndPointComparer : System.Collections.Generic.IEqualityComparer<IPEndPoint>
    {
        public bool Equals(IPEndPoint x, IPEndPoint y)
        {
            // The address comparison runs only when the ports already match.
            return (x.Port == y.Port) && x.Address.Equals(y.Address);
        }

        public int GetHashCode(IPEndPoint obj)
        {
            return obj.GetHashCode();
        }
    }
}
