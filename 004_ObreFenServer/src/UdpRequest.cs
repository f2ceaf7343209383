/*
 * Holds one request to a device and its outcome. SetResponse stores each response and tells the
 * caller whether it is final; UpdateState records the success flag and message and releases any
 * thread blocked in Wait. UdpResult is the outcome handed back, with Data null on failure.
 */
using System.Net;
using System.Threading;

namespace ObreFen.Server
{
    /// <summary>A request sent to a device; Wait blocks until its final response arrives.</summary>
    public class UdpRequest : IUdpRequest
    {
        private readonly ManualResetEventSlim _done = new ManualResetEventSlim(false);

        public UdpRequest(IDatagram request, IPEndPoint endPoint)
        {
            Request = request;
            EndPoint = endPoint;
        }

        public IPEndPoint EndPoint { get; }
        public string Message { get; private set; }
        public IDatagram Request { get; }
        public IDatagram Response { get; private set; }
        public bool Success { get; private set; }

        /// <summary>
        /// False on timeout; the event is never reset, so once UpdateState has run, every later
        /// Wait returns true at once.
        /// </summary>
        public bool Wait(int timeout) => _done.Wait(timeout);

        /// <summary>Keeps the response; true when it is final (the device no longer reports progress).</summary>
        public bool SetResponse(IDatagram datagram)
        {
            Response = datagram;
            // An InProgress status keeps the request open, and the next response replaces this
            // one.
            return datagram.Status != DatagramStatus.InProgress;
        }

        public void UpdateState(bool success, string message = null)
        {
            Success = success;
            Message = message;
            _done.Set();
        }
    }

    public class UdpResult
    {
        private UdpResult(bool ok, string message, IDatagram data)
        {
            Ok = ok;
            Message = message;
            Data = data;
        }

        public bool Ok { get; }
        public string Message { get; }
        public IDatagram Data { get; }

        public static UdpResult GenerateSuccess(IDatagram data) => new UdpResult(true, string.Empty, data);

        public static UdpResult GenerateFail(string message) => new UdpResult(false, message, null);
    }
}
