/*
 * Routes protocol work to a per-version datagram factory. The constructor builds a fixed list of
 * factories, and each public call picks the first factory whose ApplicableTo accepts the protocol
 * version, then forwards to it. Registration requests also match on device type. Parsing received
 * bytes and decoding registration info match on version alone. When no factory matches, a plain
 * Exception is thrown.
 */
using ObreFen.Common;
using System;
using System.Linq;
using System.Net;

namespace ObreFen.Server.Common.Strategies
{
    public class CommunicationDataProcessingStrategy : ICommunicationDataProcessingStrategy
    {
        private readonly ICommunicationDataFactory[] _dataFactories;

        public CommunicationDataProcessingStrategy()
        {
            // Array order matters: lookups take the first factory that accepts, so a later entry
            // is reached only for versions or device types that the earlier ones reject.
            _dataFactories = new ICommunicationDataFactory[]
            {
                new V10DataFactory(),
                new V11DataFactory(),
                new V11_1DataFactory(),
                new V11MobileDataFactory(),
            };
        }

        public IDatagram CreateRegistRequest(
            ProtocolVersion version,
            DeviceType deviceType,
            Guid serverId, 
            IPEndPoint endPoint, 
            byte packId, 
            CommunicationDataParameters dataParameters = null)
        {
            return GetDataFactory(version, deviceType).
                        CreateRegistRequest(serverId, version, endPoint, packId, dataParameters);
        }

        public IDeviceRegistrationInfo PackageToDeviceInfo(ProtocolVersion version, IDatagram datagram)
        {
            return GetDataFactory(version).PackageToDeviceInfo(datagram);
        }

        ICommunicationDataFactory GetDataFactory(ProtocolVersion version)
        {
            var dataFactory = _dataFactories.FirstOrDefault(x => x.ApplicableTo(version));

            if (dataFactory == null)
            {
                throw new Exception("Data processor is not registered");
            }

            return dataFactory;
        }
        /// <summary>
        /// This overload is public so callers can reach factory-specific requests directly; it
        /// throws when no factory accepts the version and device type pair.
        /// </summary>
        public ICommunicationDataFactory GetDataFactory(ProtocolVersion version, DeviceType deviceType)
        {
            var dataFactory = _dataFactories.FirstOrDefault(x => x.ApplicableTo(version, deviceType));

            if (dataFactory == null)
            {
                throw new Exception("Data processor is not registered");
            }

            return dataFactory;
        }
        public IDatagram ReadResponsePackage(ProtocolVersion version, IPEndPoint endPoint, byte[] buffer)
        {
            return GetDataFactory(version).ReadResponsePackage(endPoint, buffer);
        }
    }
}
