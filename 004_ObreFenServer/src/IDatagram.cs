using System;
using System.Net;
using ObreFen.Common;

namespace ObreFen.Server
{
    /// <summary>
    /// One UDP datagram of a device protocol version: header (magic, command, status) and data.
    /// </summary>
    public interface IDatagram
    {
        ProtocolVersion Version { get; }
        ByteBuffer Data { get; }
        IPEndPoint EndPoint { get; }
        DatagramStatus Status { get; }
        bool Success { get; }
        long ReceivedFileTimeUtc { get; }
        bool IsInfoPackage { get; }
        bool IsWriteFilePackage { get; }
        bool IsPackageUndefined { get; }

        string GetDatagramTypeDescription();
        byte[] ToBytes();
        bool EqualsTo(IDatagram other);
    }
}
