/*
 * Declares the per-protocol datagram factories and the strategy that picks one. A factory builds
 * the registration request, parses a received buffer into a datagram and turns an Info datagram
 * into registration info. The strategy offers the same operations, chosen by protocol version and
 * device type.
 */
using System;
using System.Net;
using ObreFen.Common;

namespace ObreFen.Server
{
    /// <summary>Builds and reads the datagrams of one protocol version.</summary>
    public interface ICommunicationDataFactory
    {
        bool ApplicableTo(ProtocolVersion version);
        bool ApplicableTo(ProtocolVersion version, DeviceType deviceType);
        IDatagram CreateRegistRequest(Guid serverId, ProtocolVersion version, IPEndPoint endPoint, byte packId, CommunicationDataParameters dataParameters);
        IDatagram ReadResponsePackage(IPEndPoint endPoint, byte[] buffer);
        IDeviceRegistrationInfo PackageToDeviceInfo(IDatagram datagram);
    }

    /// <summary>Picks the data factory for a protocol version (and device type).</summary>
    public interface ICommunicationDataProcessingStrategy
    {
        /// <summary>
        /// dataParameters may be left out; it defaults to null.
        /// </summary>
        IDatagram CreateRegistRequest(ProtocolVersion version, DeviceType deviceType, Guid serverId, IPEndPoint endPoint, byte packId, CommunicationDataParameters dataParameters = null);
        IDeviceRegistrationInfo PackageToDeviceInfo(ProtocolVersion version, IDatagram datagram);
        ICommunicationDataFactory GetDataFactory(ProtocolVersion version, DeviceType deviceType);
        IDatagram ReadResponsePackage(ProtocolVersion version, IPEndPoint endPoint, byte[] buffer);
    }
}
