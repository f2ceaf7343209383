/*
 * Builds and parses datagrams for protocol V10 with the legacy command set, and accepts only V10
 * with devices whose physical type is Complex. Each request method packs a command-specific
 * payload and hands it to the private CreateDatagram. That method appends any serialized extra
 * parameters and wraps the result in a DatagramV10. Received bytes are wrapped the same way, but
 * without a command. Several request methods throw NotImplementedException instead of building a
 * datagram.
 */
using ObreFen.Common;
using ObreFen.Common.Extensions;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace ObreFen.Server.Common.Strategies
{
    class V10DataFactory : ICommunicationDataFactory
    {
        readonly ProtocolVersion ApplicableVersion = ProtocolVersion.V10;
        readonly DeviceType ApplicableDeviceType = DeviceType.Complex;

        public bool ApplicableTo(ProtocolVersion version)
        {
            return this.ApplicableVersion == version;
        }

        public bool ApplicableTo(ProtocolVersion version, DeviceType deviceType)
        {
            return this.ApplicableVersion == version && deviceType.IsOfPhysicalType(this.ApplicableDeviceType);
        }

        public IDatagram ReadResponsePackage(IPEndPoint endPoint, byte[] buffer)
        {
            return CreateDatagram(endPoint, buffer);
        }

        /// <summary>
        /// Decodes a registration reply by reading fields in sequence: a 4-byte protocol code, 4
        /// bytes of device info, a 6-byte hardware id and a 20-byte UTF-8 name, 34 bytes in all.
        /// Unknown protocol codes fall back to ProtocolVersion.LastVersion, and the device uid is
        /// always Guid.Empty here.
        /// </summary>
        public IDeviceRegistrationInfo PackageToDeviceInfo(IDatagram datagram)
        {
            ProtocolVersion version = ProtocolVersion.FindByCode(
                BitConverterEx.GetUInt32(datagram.Data)) ?? ProtocolVersion.LastVersion;

            byte[] deviceinfo = datagram.Data.GetBytes(4);
            // Type and serial come from the same four bytes: the type from the first two as Int16,
            // the serial from all four as UInt32.
            DeviceType deviceType = (DeviceType)BitConverter.ToInt16(deviceinfo, 0);
            uint deviceSerialNumber = BitConverter.ToUInt32(deviceinfo, 0);

            byte[] id = datagram.Data.GetBytes(6);
            // The 6-byte id is copied into a zeroed 8-byte array so it can be read as a UInt64;
            // the last two bytes stay zero.
            byte[] tmp = new byte[8];
            Array.Copy(id, tmp, 6);
            var uid = BitConverter.ToUInt64(tmp, 0);

            var physAddr = new PhysicalAddress(id);

            // The name field has a fixed width, so trailing NUL padding is stripped: a 5-character
            // ASCII name padded with 15 zeros comes back as 5 characters.
            var name = Encoding.UTF8.GetString(datagram.Data.GetBytes(20)).
                   TrimEnd(new[] { '\0' });

            return new DeviceRegistrationInfo(
                version,
                deviceSerialNumber,
                physAddr,
                deviceType,
                name,
                Guid.Empty,
                uid);
        }

        /// <summary>
        /// Registration payload: the protocol code as a uint, the current time as an 8-byte file
        /// time, then the 16-byte server id. Extra parameters, if given, follow after.
        /// </summary>
        public IDatagram CreateRegistRequest(Guid serverId, ProtocolVersion version, IPEndPoint endPoint, byte packId, CommunicationDataParameters dataParameters)
        {
            byte[] specificData = DeviceExtension.ConcatArrays(new[]
                {
                    BitConverterEx.ToBytes((uint)version),
                    BitConverterEx.ToBytes(DateTime.Now.ToFileTimeUtc()),
                    serverId.ToByteArray()
                });
            return CreateDatagram(endPoint, CommandTypeLegacy.Registration, packId, specificData, dataParameters);
        }

        /// <summary>
        /// The sync payload is only the 8-byte current file time, plus any extra parameters.
        /// </summary>
        public IDatagram CreateSyncRequest(IPEndPoint endPoint, byte packId, CommunicationDataParameters dataParameters)
        {
            byte[] specificData = BitConverterEx.ToBytes(DateTime.Now.ToFileTimeUtc());

            return CreateDatagram(endPoint, CommandTypeLegacy.Sync, packId, specificData, dataParameters);
        }

        public IDatagram CreateGetGamesListRequest(IPEndPoint endPoint, byte packId, CommunicationDataParameters dataParameters = null)
        {
            throw new NotImplementedException();
        }

        public IDatagram CreateGetStatRequest(IPEndPoint endPoint, byte packId, Guid gameId, uint startRecordNumber, CommunicationDataParameters dataParameters = null)
        {
            throw new NotImplementedException();
        }

        public IDatagram CreateGetParamListRequest(IPEndPoint endPoint, byte packId, CommunicationDataParameters dataParameters)
        {
            return CreateDatagram(endPoint, CommandTypeLegacy.GetParamList, packId, new byte[] { }, dataParameters);
        }
        public IDatagram CreateReadParamRequest(IPEndPoint endPoint, byte packId, CommunicationDataParameters dataParameters)
        {
            return CreateDatagram(endPoint, CommandTypeLegacy.ReadParams, packId, new byte[] { }, dataParameters);
        }

        public IDatagram CreateSetSetverControlRequest(IPEndPoint endPoint, byte packId, bool serverControlValue, CommunicationDataParameters dataParameters)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The payload is five uints, 20 bytes: a leading zero, then slot, file id, file type and
        /// size. No extra parameters are attached.
        /// </summary>
        public IDatagram CreateCreateFileRequest(IPEndPoint endPoint, byte packId, uint slotNumber, uint fileId, uint fileType, uint fileSize)
        {
            byte[] specificData = DeviceExtension.ConcatArrays(new[]
                {
                    BitConverterEx.ToBytes((uint)0),
                    BitConverterEx.ToBytes(slotNumber),
                    BitConverterEx.ToBytes(fileId),
                    BitConverterEx.ToBytes(fileType),
                    BitConverterEx.ToBytes(fileSize)
                });

            return CreateDatagram(endPoint, CommandTypeLegacy.CreateFile, packId, specificData, null);
        }

        /// <summary>
        /// The payload is handle and slot as uints followed by the raw file bytes, so a 100-byte
        /// chunk yields a 108-byte payload before any parameters.
        /// </summary>
        public IDatagram CreateWriteFileRequest(IPEndPoint endPoint, byte packId, uint handle, uint slotNumber, byte[] fileData, CommunicationDataParameters dataParameters = null)
        {
            byte[] specificData = DeviceExtension.ConcatArrays(new[]
                {
                    BitConverterEx.ToBytes(handle),
                    BitConverterEx.ToBytes(slotNumber),
                    fileData
                });

            return CreateDatagram(endPoint, CommandTypeLegacy.WriteFile, packId, specificData, dataParameters);
        }

        public IDatagram CreateWriteParamsRequest(IPEndPoint endPoint, byte packId, uint handle, CommunicationDataParameters dataParameters = null)
        {
            throw new NotImplementedException();
        }

        public System.Collections.Generic.Dictionary<byte, DatagramStatus> PackageToWriteParamsResult(IDatagram datagram)
        {
            throw new NotImplementedException();
        }

        public IDatagram CreateStartGameRequest(IPEndPoint endPoint, byte packId, Guid gameId, DateTime startTime, TimeSpan gameDuration, CommunicationDataParameters dataParameters = null)
        {
            throw new NotImplementedException();
        }

        public IDatagram CreateStopGameRequest(IPEndPoint endPoint, byte packId, CommunicationDataParameters dataParameters = null)
        {
            throw new NotImplementedException();
        }

        public IDatagram CreateClearStatRequest(IPEndPoint endPoint, byte packId, CommunicationDataParameters dataParameters = null)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Shared builder for outgoing commands. With parameters, the payload is specificData
        /// followed by their serialized bytes; otherwise specificData is used as is.
        /// </summary>
        IDatagram CreateDatagram(IPEndPoint endPoint,
            CommandTypeLegacy commandType,
            byte packId,
            byte[] specificData,
            CommunicationDataParameters dataParameters)
        {
            var data = specificData;
            if (dataParameters != null)
            {
                data = DeviceExtension.ConcatArrays(new[] { specificData, dataParameters.ToBytes() });
            }

            var datagram = new DatagramV10(ApplicableVersion,
                endPoint,
                commandType,
                packId,
                new ByteBuffer(data));
            return datagram;
        }
        /// <summary>
        /// Wraps raw received bytes without a command type; ReadResponsePackage goes through this
        /// path.
        /// </summary>
        public IDatagram CreateDatagram(IPEndPoint endPoint, byte[] buffer)
        {
            var datagram = new DatagramV10(ApplicableVersion, endPoint, new ByteBuffer(buffer));

            return datagram;
        }
    }
}
