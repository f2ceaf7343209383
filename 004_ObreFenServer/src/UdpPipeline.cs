/*
 * Moves the server's datagrams over one UDP socket bound to a fixed port with broadcast enabled.
 * Run starts a receive loop that hands each packet to HandleResponse on the thread pool. SendAsync
 * sends and does not wait for a reply. SendSync adds the request to _sentRequests, sends it and
 * waits; HandleResponse completes the request when a matching datagram arrives. Info datagrams
 * become InfoReceived events, and datagrams that match no pending request, or that are write-file
 * datagrams, go to the router. Run must be called before Stop, and before SendSync can receive
 * replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ObreFen.Common;

namespace ObreFen.Server
{
    public class UdpPipeline
    {
        private readonly int _port;
        private readonly int _timeout;
        /// <summary>
        /// Number of tries SendSync makes when the caller passes no count.
        /// </summary>
        private readonly int _tryCount;
        private ILog _log;

        /// <summary>
        /// Created by Run; Stop uses it without a null check, so calling Stop before Run throws.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private UdpClient _udpClient;

        public event Action<UdpPipeline, IDatagram> InfoReceived;
        public event Action<UdpPipeline, IDatagram> ResponseReceived;

        public ProtocolVersion Version { get; }
        public IPEndPoint BroadcastEndPoint { get; }
        public UdpClient Udp => this._udpClient;

        private readonly IDeviceRequestsRouter _requestRouter;

        /// <summary>
        /// Guards _sentRequests, which sending threads and concurrent packet handlers both modify.
        /// </summary>
        private object _lock = new object();
        private List<IUdpRequest> _sentRequests = new List<IUdpRequest>();

        public UdpPipeline(ProtocolVersion version, int port, int timeout, int tryCount, 
            IDeviceRequestsRouter requestRouter, ILog log)
        {
            this._port = port;
            this._timeout = timeout;
            this._tryCount = tryCount;
            this._log = log;
            this.Version = version;
            this._requestRouter = requestRouter;

            // Binds the local port; the same port number is the destination for broadcasts.
            this._udpClient = new UdpClient(this._port);
            this._udpClient.EnableBroadcast = true;
            this._udpClient.Client.Blocking = false;

            this.BroadcastEndPoint = new IPEndPoint(IPAddress.Broadcast, this._port);
        }

        /// <summary>
        /// Asynchronously send data without waiting for a response
        /// </summary>
        /// <param name="data">The data to be sent</param>
        /// <param name="deviceLog">Special logger for device events</param>
        public void SendAsync(IDatagram data, DeviceLog deviceLog = null)
        {
            var udpRequest = new UdpRequest(data, data.EndPoint);
            this.SendAsync(udpRequest, deviceLog);
        }

        public void SendAsync(IUdpRequest udpRequest, DeviceLog deviceLog = null)
        {
            try
            {
                byte[] outBytes = udpRequest.Request.ToBytes();
                // The returned task is not awaited, so the catch sees only errors raised before
                // the send is handed off, such as those from ToBytes.
                this._udpClient.SendAsync(outBytes, outBytes.Length, udpRequest.EndPoint);
            }
            catch (Exception ex)
            {
                this._log.Debug("Error sending async request: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Send data and wait for a response
        /// </summary>
        /// <param name="data">The data to be sent</param>
        /// <param name="deviceLog">Special logger for device events</param>
        /// <param name="attempts">Number of attempts</param>
        /// <returns>The result of the request.</returns>
        public UdpResult SendSync(IDatagram data, ILog deviceLog, int? attempts = null)
        {
            var udpRequest = new UdpRequest(data, data.EndPoint);
            return this.SendSync(udpRequest, deviceLog, attempts);
        }

        public UdpResult SendSync(IUdpRequest udpRequest, ILog deviceLog, int? attempts = null)
        {
            try
            {
                // A null count falls back to _tryCount; a count of 0 or less skips the loop and
                // returns the failure result at once.
                attempts = attempts.HasValue ? attempts : this._tryCount;

                // The same request object is resent on each try, so a reply to an earlier try can
                // still complete it. The worst case is about attempts times _timeout of waiting.
                for (int i = 1; i <= attempts.Value; i++)
                {
                    var result = this.SendSyncInternal(udpRequest, deviceLog);

                    if (result.Ok)
                    {
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                this._log.Exception(ex);
            }

            return UdpResult.GenerateFail($"Unable to get response after {this._tryCount} attempts");
        }

        /// <summary>
        /// Send a request and wait for its response
        /// </summary>
        /// <param name="udpRequest">The request to be sent</param>
        /// <param name="deviceLog">Special logger for device events</param>
        /// <returns>The result of the request.</returns>
        private UdpResult SendSyncInternal(IUdpRequest udpRequest, ILog deviceLog = null)
        {
            byte[] outBytes = udpRequest.Request.ToBytes();
            lock (this._lock)
            {
                // The request is registered before sending, so a fast reply handled on the receive
                // side can already find it.
                this._sentRequests.Add(udpRequest);
            }

            // Client is null once the UdpClient has been closed, for example by Stop.
            if (this._udpClient.Client == null)
            {
                lock (this._lock)
                {
                    this._sentRequests.Remove(udpRequest);
                }

                return UdpResult.GenerateFail("Udp client is closed or disposed");
            }

            this._udpClient.SendAsync(outBytes, outBytes.Length, udpRequest.EndPoint);

            // Wait returns true only after HandleResponse has set the response and signalled the
            // request.
            bool isTimedOut = !udpRequest.Wait(this._timeout);
            if (isTimedOut)
            {
                lock (this._lock)
                {
                    // Removing the request on timeout means a late reply no longer matches it and
                    // goes to the router instead.
                    this._sentRequests.Remove(udpRequest);
                }

                return UdpResult.GenerateFail("[response timeout]");
            }

            return UdpResult.GenerateSuccess(udpRequest.Response);
        }

        public void Run()
        {
            this._cancellationTokenSource = new CancellationTokenSource();

            Task.Factory.StartNew(async () =>
            {
                // Cancellation is checked only between receives. Stop also closes the socket, so a
                // pending ReceiveAsync fails, the error is swallowed and the loop sees the
                // cancellation.
                while (!this._cancellationTokenSource.IsCancellationRequested)
                {
                    try
                    {
                        UdpReceiveResult receivedPacket = await this._udpClient.ReceiveAsync();
                        // The handler runs on its own task so receiving is not blocked, which
                        // means several packets can be handled at once.
                        Task.Run(() => this.HandleResponse(receivedPacket));
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }

        public void HandleInfoReceived(IDatagram infoDatagram)
        {
            // Because the method is public, non-info datagrams are ignored here as well.
            if (!infoDatagram.IsInfoPackage)
            {
                return;
            }

            // Subscribers run on a separate task, so a slow handler does not hold up packet
            // processing.
            Task.Run(() => this.InfoReceived?.Invoke(this, infoDatagram));
        }

        private void HandleResponse(UdpReceiveResult receivedPacket)
        {
            IDatagram datagram = this._requestRouter.ReadResponse(this.Version, receivedPacket);

            if (datagram.IsPackageUndefined)
            {
                this._log.Debug($"GOT undefined package {receivedPacket.RemoteEndPoint} {receivedPacket.Buffer.ToHexString(" ")}");
                return;
            }

            if (datagram.IsInfoPackage)
            {
                this.HandleInfoReceived(datagram);
                return;
            }

            // Subscribers get a clone; the clone shares the original's Data buffer.
            this.ResponseReceived?.Invoke(this, (IDatagram)((ICloneable)datagram).Clone());

            lock (this._lock)
            {
                // The first pending request whose EqualsTo accepts the datagram is chosen. For the
                // shown datagram types this compares version, magic, command type and endpoint,
                // plus owner and pack id for V1.0.
                var request = this._sentRequests.FirstOrDefault(r => r.Request.EqualsTo(datagram));
                // Write-file datagrams always go to the router, and any request they match stays
                // pending.
                if (request == null || datagram.IsWriteFilePackage)
                {
                    this._requestRouter.SubmitRequestFromDevice(datagram);
                    return;
                }

                // If SetResponse returns false, the request stays registered and can match a later
                // datagram.
                if (request.SetResponse(datagram))
                {
                    this._sentRequests.Remove(request);
                    request.UpdateState (true, null);
                }
            }
        }

        public void Stop()
        {
            // Cancelling before closing lets the receive loop end when the pending receive fails.
            this._cancellationTokenSource.Cancel();
            this._udpClient.Close();
            ((IDisposable)this._udpClient).Dispose();
        }
    }
}
