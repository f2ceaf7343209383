/*
 * UDP request contract: callers wait with a timeout while the response and success state are set
 * separately.
 */
using ObreFen.Common;
using System.Net;

namespace ObreFen.Server
{
    public interface IUdpRequest
    {
        IPEndPoint EndPoint { get; }
        string Message { get; }
        IDatagram Request { get; }
        IDatagram Response { get; }
        bool Success { get; }

        bool Wait(int timeout);
        bool SetResponse(IDatagram datagram);
        void UpdateState(bool success, string message = null);
    }
}
