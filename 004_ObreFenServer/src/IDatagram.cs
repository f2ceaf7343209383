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
        uint Magic { get; }
        ByteBuffer Data { get; }
        IPEndPoint EndPoint { get; }
        DatagramStatus Status { get; }
        bool Success { get; }
        DateTime ReceivedTime { get; }
        long ReceivedFileTimeUtc { get; }
        int Length { get; }
        bool IsInfoPackage { get; }
        bool IsSyncPackage { get; }
        bool IsWriteFilePackage { get; }
        bool IsCreateFilePackage { get; }
        bool IsPackageUndefined { get; }
        byte[] SourceData { get; }

        string ToDebugString();
        string GetDatagramTypeDescription();
        byte[] ToBytes();
        ByteBuffer ToByteBuffer();
        bool EqualsTo(IDatagram other);
    }
}
