/*
 * Contract for a handler bound to an endpoint that accepts datagrams from a device and parses raw
 * response bytes for a given protocol version.
 */
using System.Net;
using ObreFen.Common;

namespace ObreFen.Server
{
    public interface IDeviceRequestsHandler
    {
        IPEndPoint EndPoint { get; }

        bool SubmitRequestFromDevice(IDatagram datagram);

        IDatagram ReadResponse(ProtocolVersion version, byte[] buffer);
    }
}
