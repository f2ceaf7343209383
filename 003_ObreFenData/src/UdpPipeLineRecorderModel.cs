/*
 * Stores one recorded UDP datagram with its sender, protocol version and time offset through
 * BaseModel<UdpPipeLineRecorderModel>. The endpoint is kept as an address string and a port, so
 * the document holds plain fields, and GetIPEndPoint rebuilds it when needed.
 */
using ObreFen.Common;
using System.Net;

namespace ObreFen.Data
{
    public partial class UdpPipeLineRecorderModel : BaseModel<UdpPipeLineRecorderModel>
    {
        public UdpPipeLineRecorderModel()
        {
        }

        public UdpPipeLineRecorderModel(ProtocolVersion protocolVersion, byte[] data, IPEndPoint endPoint, long millisecondsFromStart, bool isInfo)
        {
            ProtocolVersion = protocolVersion;
            Data = data;
            MillisecondsFromStart = millisecondsFromStart;
            IsInfo = isInfo;
            IPAddressString = endPoint.Address.ToString();
            Port = endPoint.Port;
        }

        public byte[] Data { get; set; }
        public long MillisecondsFromStart { get; set; }
        public string IPAddressString { get; set; }
        public int Port { get; set; }
        public ProtocolVersion ProtocolVersion { get; set; }
        public bool IsInfo { get; set; }

        public IPEndPoint GetIPEndPoint()
        {
            // IPAddress.Parse throws FormatException if the stored string is not a valid address.
            return new IPEndPoint(IPAddress.Parse(IPAddressString), Port);
        }
        public override string ToString()
        {
            // Milliseconds become seconds with three decimals, e.g. 1234 gives 1.234, written with
            // the current culture's decimal separator.
            string timeFromStart = ((decimal)MillisecondsFromStart / 1000m).ToString("0.000");
            return string.Format("{0} {1} [{2}] {3} {4} {5}", timeFromStart, ProtocolVersion, Data.Length, GetIPEndPoint(), IsInfo ? "info" : "", Datagram);
        }
    }
}
