/*
 * Contract for decoding received UDP packets into datagrams and accepting datagrams sent by
 * devices.
 */
using ObreFen.Common;
using System.Net.Sockets;

namespace ObreFen.Server
{
    public interface IDeviceRequestsRouter
    {
        IDatagram ReadResponse(ProtocolVersion version, UdpReceiveResult receivedPacket);
        bool SubmitRequestFromDevice(IDatagram datagram);
    }
}
