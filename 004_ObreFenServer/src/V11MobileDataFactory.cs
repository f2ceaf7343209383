/*
 * Builds and parses V11 mobile protocol datagrams for mobile player devices. Each Create method
 * chooses a MobileCommandType and status, then passes command-specific bytes to the private
 * CreateDatagram. That method appends the serialized dataParameters when given and wraps the
 * result in a DatagramMobile. Received buffers become DatagramMobile objects, whose Data is then
 * read in order by PackageToDeviceInfo or PackageToWriteParamsResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ObreFen.Common;
using ObreFen.Common.Extensions;

namespace ObreFen.Server
{
    class V11MobileDataFactory : ICommunicationDataFactory
    {
        private readonly ProtocolVersion ApplicableVersion = ProtocolVersion.V11_Mobile;
        private readonly DeviceType[] ApplicableDeviceType = {DeviceType.MobilePlayer};

        /// <summary>
        /// Matches on protocol version only, whatever the device type.
        /// </summary>
        public bool ApplicableTo(ProtocolVersion version)
        {
            return ApplicableVersion == version;
        }

        /// <summary>
        /// Requires both the V11 mobile version and the MobilePlayer device type.
        /// </summary>
        public bool ApplicableTo(ProtocolVersion version, DeviceType deviceType)
        {
            return ApplicableVersion == version && ApplicableDeviceType.Contains(deviceType);
        }

        public IDatagram CreateKeepAliveResponse(IPEndPoint endPoint, CommunicationDataParameters dataParameters = null)
        {
            return CreateDatagram(endPoint, MobileCommandType.pingResp, DatagramStatus.Ok, new byte[0],
                dataParameters);
        }

        /// <summary>
        /// Bind gives bindPlayerResp, and every other binding request value gives unbindPlayerResp.
        /// </summary>
        public IDatagram CreateBindResponse(IPEndPoint endPoint, DatagramStatus status, MobilePlayerBindingRequestType command, CommunicationDataParameters dataParameters = null)
        {
            var commandType = command == MobilePlayerBindingRequestType.Bind ? MobileCommandType.bindPlayerResp : MobileCommandType.unbindPlayerResp;
            return CreateDatagram(endPoint, commandType, status, new byte[0], dataParameters);
        }

        public IDatagram CreateUnbindResponse(IPEndPoint endPoint, CommunicationDataParameters dataParameters = null)
        {
            return CreateDatagram(endPoint, MobileCommandType.unbindPlayerResp, DatagramStatus.Ok, new byte[0],
                dataParameters);
        }

        /// <summary>
        /// Start and stop requests carry the 16-byte game id and are sent with status InProcess.
        /// </summary>
        public IDatagram CreateStartGameRequest(IPEndPoint endPoint, Guid gameId, CommunicationDataParameters dataParameters = null)
        {
            return CreateDatagram(endPoint, MobileCommandType.startGameReq, DatagramStatus.InProcess,
                gameId.ToByteArray(), dataParameters);
        }

        public IDatagram CreateStopGameRequest(IPEndPoint endPoint, Guid gameId, CommunicationDataParameters dataParameters = null)
        {
            return CreateDatagram(endPoint, MobileCommandType.stopGameReq, DatagramStatus.InProcess,
                gameId.ToByteArray(), dataParameters);
        }

        /// <summary>
        /// The payload is the RecvTime bytes, the current UTC file time, the 16-byte server id and
        /// the PlayerName parameter bytes. dataParameters is only read from, never appended.
        /// </summary>
        public IDatagram CreateRegistRequest(Guid serverId, ProtocolVersion version, IPEndPoint endPoint, byte packId,
            CommunicationDataParameters dataParameters)
        {
            long time = DateTime.UtcNow.ToFileTimeUtc();

            // RecvTime must be a CommunicationDataParameter<long>, or this cast fails.
            var recvTime = (CommunicationDataParameter<long>) dataParameters["RecvTime"];
            var nickName = dataParameters["PlayerName"];

            var specData = DeviceExtension.ConcatArrays(recvTime.ToBytes(), BitConverterEx.ToBytes(time),
                serverId.ToByteArray(), nickName.ToBytes());


            return CreateDatagram(endPoint, MobileCommandType.registerReq, DatagramStatus.InProcess, specData, null);
        }

        public IDatagram ReadResponsePackage(IPEndPoint endPoint, byte[] buffer)
        {
            return new DatagramMobile(ApplicableVersion, endPoint, new ByteBuffer(buffer));
        }

        /// <summary>
        /// Reads Data in sequence: a 4-byte protocol version code, 4 bytes for device type and
        /// timestamp, an 8-byte MAC, a 16-byte Guid, then the rest as the device name.
        /// </summary>
        public IDeviceRegistrationInfo PackageToDeviceInfo(IDatagram datagram)
        {
            // An unknown version code falls back to ProtocolVersion.LastVersion.
            var ver = ProtocolVersion.FindByCode(BitConverterEx.GetUInt32(datagram.Data));

            var version = ver == null ? ProtocolVersion.LastVersion : ver.Value;

            var deviceTypesBytes = datagram.Data.GetBytes(4);
            var deviceType = (DeviceType) BitConverter.ToInt16(deviceTypesBytes, 0);

            var timestamp = BitConverter.ToUInt32(deviceTypesBytes, 0);
            var mac = BitConverter.ToUInt64(datagram.Data.GetBytes(8), 0);

            var inst = new Guid(datagram.Data.GetBytes<Guid>());
            // Everything still unread is taken as the name, decoded with ToString1251.
            var deviceName = datagram.Data.GetUnreadData().ToString1251();

            return new MobileDeviceRegistrationInfo(version, timestamp, mac.ToString(), deviceType, deviceName, inst, mac);
        }

        public IDatagram CreateChangeNameResponse(IPEndPoint endPoint, DatagramStatus status,
            CommunicationDataParameters dataParameters = null)
        {
            return CreateDatagram(endPoint, MobileCommandType.changePlayerNameResp, status, new byte[0], dataParameters);
        }

        public IDatagram CreateCheckGameResponse(IPEndPoint endPoint, DatagramStatus status, Guid? gameId = null, CommunicationDataParameters dataParameters = null)
        {
            // The response carries the 16-byte game id when one is given, and an empty payload
            // otherwise.
            var data = gameId == null ? new byte[0] : gameId.Value.ToByteArray();
            return CreateDatagram(endPoint, MobileCommandType.checkGameResp, status, data, dataParameters);
        }

        public IDatagram CreateGetGameStatsResponse(IPEndPoint endPoint, DatagramStatus status,
            CommunicationDataParameters dataParameters = null)
        {
            return CreateDatagram(endPoint, MobileCommandType.getGameStatisticResp, status, new byte[0], dataParameters);
        }

        public IDatagram CreateGetGameHistStatsResponse(IPEndPoint endPoint, DatagramStatus status, byte[] data)
        {
            return CreateDatagram(endPoint, MobileCommandType.getGameStatisticHistResp, status, data, null);
        }

        /// <summary>
        /// Skips the 4-byte protocol version, then reads (parameter code, status) byte pairs until
        /// no data is left.
        /// </summary>
        public Dictionary<byte, DatagramStatus> PackageToWriteParamsResult(IDatagram datagram)
        {
            var protoVer = BitConverterEx.GetUInt32(datagram.Data); // версия протокола

            var statuses = new Dictionary<byte, DatagramStatus>();
            while (datagram.Data.UnreadLength > 0)
            {
                byte code = BitConverterEx.GetByte(datagram.Data); //параметр

                byte status = BitConverterEx.GetByte(datagram.Data); // статус записи параметра

                // If a code repeats, its first status is kept.
                if (!statuses.ContainsKey(code))
                    statuses.Add(code, (DatagramStatus) status);
            }

            return statuses;
        }

        private IDatagram CreateDatagram(IPEndPoint endPoint, MobileCommandType commandType, DatagramStatus status,
            byte[] specificData, CommunicationDataParameters dataParameters)
        {
            var commValue = specificData;
            // Without parameters the payload is the specific data alone.
            if (dataParameters != null)
            {
                commValue = DeviceExtension.ConcatArrays(specificData, dataParameters.ToBytes());
            }

            return new DatagramMobile(ApplicableVersion, endPoint, commandType, status, new ByteBuffer(commValue));
        }

        /// <summary>
        /// Parses a received buffer the same way ReadResponsePackage does.
        /// </summary>
        public IDatagram CreateDatagram(IPEndPoint endPoint, byte[] buffer)
        {
            return new DatagramMobile(ApplicableVersion, endPoint, new ByteBuffer(buffer));
        }
    }
}
