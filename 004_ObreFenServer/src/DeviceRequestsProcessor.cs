/*
 * Sends requests to one device through a shared UdpPipeline and keeps two timestamps. One is the
 * time of the latest send through any of its methods; the other is the time of the latest reply
 * from the device's endpoint, taken from the pipeline's ResponseReceived event. The constructor
 * subscribes to that event and Dispose unsubscribes, so an instance keeps being notified until it
 * is disposed.
 */
using System.Net;
using ObreFen.Common;
using System;

// ReSharper disable once CheckNamespace
namespace ObreFen.Server
{
    internal class DeviceRequestsProcessor : IDisposable
    {
        private readonly UdpPipeline _pipeline;
        private readonly IPEndPoint _deviceEndPoint;
        private readonly DeviceLog _deviceLog;
        private DateTime _lastResponseTime;

        public DateTime LastRequestTime { get; private set; }

        public DateTime LastResponseTime
        {
            get => _lastResponseTime;
            set => _lastResponseTime = value;
        }

        public DeviceRequestsProcessor(UdpPipeline pipeline, IPEndPoint deviceEndPoint, DeviceLog deviceLog)
        {
            // With a null pipeline the constructor returns at once, leaving every field unset and
            // subscribing to nothing.
            if (pipeline == null)
                return;

            _deviceEndPoint = deviceEndPoint;
            _deviceLog = deviceLog;
            _pipeline = pipeline;
            _pipeline.ResponseReceived += PipelineResponseReceived;
            // Starts at construction time, so LastResponseTime has a value before any reply
            // arrives.
            LastResponseTime = DateTime.Now;
        }

        private void PipelineResponseReceived(UdpPipeline udp, IDatagram datagram)
        {
            // The pipeline is shared, so it also delivers replies from other endpoints; those are
            // ignored, and only this device's replies refresh LastResponseTime.
            if (datagram == null || !datagram.EndPoint.Equals(_deviceEndPoint))
                return;

            LastResponseTime = DateTime.Now;
        }

        public void Dispose()
        {
            _pipeline.ResponseReceived -= PipelineResponseReceived;
        }

        public UdpResult SendSync(IDatagram data, int? attempts = null)
        {
            LastRequestTime = DateTime.Now;
            return _pipeline.SendSync(data, _deviceLog, attempts);
        }

        public UdpResult SendSync(IUdpRequest udpRequest, int? attempts = null)
        {
            LastRequestTime = DateTime.Now;
            return _pipeline.SendSync(udpRequest, _deviceLog, attempts);
        }

        public void SendAsync(IDatagram datagram)
        {
            // The request is addressed to the datagram's own endpoint, not to the device endpoint
            // given to the constructor.
            var request = new UdpRequest(datagram, datagram.EndPoint);

            SendAsync(request);
        }

        public void SendAsync(IUdpRequest udpRequest)
        {
            LastRequestTime = DateTime.Now;
            _pipeline.SendAsync(udpRequest, _deviceLog);
        }
    }
}
