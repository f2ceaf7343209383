/*
 * Builds and parses datagrams for protocol V11 with the current command set, accepting devices
 * whose physical type is Complex or FieldDevice. Request methods pack a command-specific payload
 * and pass it to CreateDatagram, which appends serialized extra parameters when present and wraps
 * the result in a DatagramV11. Some methods read named entries (RecvTime, Handle, FileOffset) out
 * of the passed parameters. CreateCreateFileRequest removes Handle before the rest are appended,
 * so the handle is sent only once. A subclass can retarget the whole set to another version
 * through ApplicableVersion and the virtual methods.
 */
using ObreFen.Common;
using ObreFen.Common.Extensions;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Linq;

namespace ObreFen.Server.Common.Strategies
{
    class V11DataFactory : ICommunicationDataFactory
    {
        /// <summary>
        /// This field is not readonly so a derived factory can retarget itself in its constructor.
        /// Both ApplicableTo overloads and every datagram built read it.
        /// </summary>
        protected ProtocolVersion ApplicableVersion = ProtocolVersion.V11;
        protected readonly DeviceType[] ApplicableDeviceType = new[]
        {
            DeviceType.Complex,
            DeviceType.FieldDevice
        };
        public V11DataFactory()
        {

        }

        public bool ApplicableTo(ProtocolVersion version)
        {
            return this.ApplicableVersion == version;
        }

        /// <summary>
        /// Returns true when the version matches and the device's physical type is either of the
        /// listed types.
        /// </summary>
        public bool ApplicableTo(ProtocolVersion version, DeviceType deviceType)
        {
            return this.ApplicableVersion == version &&
                    this.ApplicableDeviceType.Any(x => deviceType.IsOfPhysicalType(x));
        }

        /// <summary>
        /// Empty payload: the request carries only command, pack id and any extra parameters.
        /// Restart, StopGame and ClearStat work the same way.
        /// </summary>
        public IDatagram CreateGetParamListRequest(IPEndPoint endPoint, byte packId, CommunicationDataParameters dataParameters = null)
        {
            return CreateDatagram(endPoint, CommandType.GetParamList, packId, new byte[] { }, dataParameters);
        }
        public IDatagram CreateReadParamRequest(IPEndPoint endPoint, byte packId, CommunicationDataParameters dataParameters = null)
        {
            return CreateDatagram(endPoint, CommandType.GetDeviceParam, packId, new byte[] { }, dataParameters);
        }
        public IDatagram CreateGetGamesListRequest(IPEndPoint endPoint, byte packId, CommunicationDataParameters dataParameters = null)
        {
            return CreateDatagram(endPoint, CommandType.GetGamesList, packId, new byte[] { }, dataParameters);
        }

        /// <summary>
        /// Payload: the 16-byte game id followed by the uint record number to start from, 20 bytes
        /// before any parameters.
        /// </summary>
        public IDatagram CreateGetStatRequest(IPEndPoint endPoint, byte packId, Guid gameId, uint startRecordNumber, CommunicationDataParameters dataParameters = null)
        {
            var data = DeviceExtension.ConcatArrays(new[]
                {
                    gameId.ToByteArray(),
                    BitConverterEx.ToBytes(startRecordNumber)
                });
            return CreateDatagram(endPoint, CommandType.GetStatistic, packId, data, dataParameters);
        }

        /// <summary>
        /// The payload is the boolean as serialized by BitConverterEx, followed by any extra
        /// parameters.
        /// </summary>
        public IDatagram CreateSetSetverControlRequest(IPEndPoint endPoint, byte packId, bool serverControlValue, CommunicationDataParameters dataParameters = null)
        {
            var data = BitConverterEx.ToBytes(serverControlValue);
            return CreateDatagram(endPoint,
                CommandType.SetServerControl,
                packId,
                data,
                dataParameters);
        }

        /// <summary>
        /// Requires dataParameters with a RecvTime entry of type long; a null collection, a missing
        /// entry or a differently typed one makes this throw. The payload is that value's bytes,
        /// the current UTC file time and the 16-byte server id. The parameters themselves are not
        /// appended.
        /// </summary>
        public virtual IDatagram CreateRegistRequest(Guid serverId, ProtocolVersion version, IPEndPoint endPoint, byte packId, CommunicationDataParameters dataParameters)
        {
            var time = DateTime.UtcNow.ToFileTimeUtc();
            var recvTime = (CommunicationDataParameter<long>)dataParameters["RecvTime"];

            byte[] specificData = DeviceExtension.ConcatArrays(new[]
                {
                    recvTime.ToBytes(),
                    BitConverterEx.ToBytes(time),
                    serverId.ToByteArray()
                });
            return CreateDatagram(endPoint,
                CommandType.Registration,
                packId,
                specificData,
                null);
        }

        /// <summary>
        /// Has the same RecvTime requirement as registration. The payload is the echoed receive
        /// time and then the current UTC file time, with no parameters appended.
        /// </summary>
        public IDatagram CreateSyncRequest(IPEndPoint endPoint, byte packId, CommunicationDataParameters dataParameters)
        {
            var recvTime = (CommunicationDataParameter<long>)dataParameters["RecvTime"];
            var time = DateTime.UtcNow.ToFileTimeUtc();
            var specificData = DeviceExtension.ConcatArrays(new[]
                {
                    recvTime.ToBytes(),
                    BitConverterEx.ToBytes(time)
                });

            return CreateDatagram(endPoint, CommandType.Sync, packId, specificData, null);
        }
        public IDatagram ReadResponsePackage(IPEndPoint endPoint, byte[] buffer)
        {
            var datagram = new DatagramV11(ApplicableVersion, endPoint, new ByteBuffer(buffer));

            return datagram;
        }
        /// <summary>
        /// Reads fields in sequence: a 4-byte protocol code, 4 bytes of device info, an 8-byte id
        /// and a 16-byte device GUID, 32 bytes in all. Unknown protocol codes fall back to
        /// LastVersion, and the name is left empty.
        /// </summary>
        public IDeviceRegistrationInfo PackageToDeviceInfo(IDatagram datagram)
        {
            DeviceType deviceType;
            uint serialNumber;
            ulong uid;
            PhysicalAddress physAddr;
            Guid deviceUid;

            ProtocolVersion version = ProtocolVersion.FindByCode(
                BitConverterEx.GetUInt32(datagram.Data)) ?? ProtocolVersion.LastVersion;

            var tmp = datagram.Data.GetBytes(4);

            // Type and serial come from the same four bytes, read as Int16 and UInt32
            // respectively.
            deviceType = (DeviceType)BitConverter.ToInt16(tmp, 0);
            serialNumber = BitConverter.ToUInt32(tmp, 0);

            var id = datagram.Data.GetBytes(8);
            // All eight id bytes serve both as the numeric uid and as the physical address.
            uid = BitConverter.ToUInt64(id, 0);

            physAddr = new PhysicalAddress(id);

            var guidInfo = datagram.Data.GetBytes<Guid>();//16 bytes

            deviceUid = new Guid(guidInfo);

            return new DeviceRegistrationInfo(
                version,
                serialNumber,
                physAddr,
                deviceType,
                string.Empty,
                deviceUid,
                uid);
        }

        /// <summary>
        /// dataParameters must be non-null and hold a Handle entry. That entry is removed from the
        /// caller's collection and placed first, followed by slot, file id and size as uints. The
        /// remaining parameters are appended after.
        /// </summary>
        public IDatagram CreateCreateFileRequest(IPEndPoint endPoint, byte packId, uint slotNumber, uint fileId, uint fileType, uint fileSize, CommunicationDataParameters dataParameters)
        {
            var handleParams = dataParameters["Handle"];
            dataParameters.Remove("Handle");

            var specificData = DeviceExtension.ConcatArrays(new[]
                {
                    handleParams.ToBytes(),
                    BitConverterEx.ToBytes(slotNumber),
                    BitConverterEx.ToBytes(fileId),
                    BitConverterEx.ToBytes(fileSize)
                });

            return CreateDatagram(endPoint,
                CommandType.CreateFile,
                packId,
                specificData,
                dataParameters);
        }

        /// <summary>
        /// FileOffset is optional. When present, it is removed from the caller's collection and
        /// placed between handle and data; otherwise the data follows the handle directly. No other
        /// parameters are sent, and dataParameters itself must not be null.
        /// </summary>
        public IDatagram CreateWriteFileRequest(IPEndPoint endPoint, byte packId, uint handle, uint slotNumber, byte[] fileData, CommunicationDataParameters dataParameters)
        {
            var fileOffsetParams = dataParameters["FileOffset"];

            byte[] fileOffset = new byte[] { };
            if (fileOffsetParams != null)
            {
                dataParameters.Remove("FileOffset");

                fileOffset = fileOffsetParams.ToBytes();
            }

            byte[] specificData = DeviceExtension.ConcatArrays(new[]
                {
                    BitConverterEx.ToBytes(handle),
                    fileOffset,
                    fileData
                });

            return CreateDatagram(endPoint,
                CommandType.WriteFile,
                packId,
                specificData,
                null);
        }

        /// <summary>
        /// The payload is the handle as a uint; the parameters to write follow as serialized extra
        /// parameters.
        /// </summary>
        public IDatagram CreateWriteParamsRequest(IPEndPoint endPoint, byte packId, uint handle, CommunicationDataParameters dataParameters = null)
        {
            var data = BitConverterEx.ToBytes(handle);
            return CreateDatagram(endPoint,
                CommandType.SetDeviceParams,
                packId,
                data,
                dataParameters);
        }
        /// <summary>
        /// Slot then file id as uints, 8 bytes. ExecuteFile and DeleteFile use the same layout with
        /// a different command.
        /// </summary>
        public IDatagram CreateReadFileInfoRequest(IPEndPoint endPoint, byte packId, uint slotNumber, uint fileId, CommunicationDataParameters dataParameters = null)
        {
            var specificData = DeviceExtension.ConcatArrays(new[]
                {
                    BitConverterEx.ToBytes(slotNumber),
                    BitConverterEx.ToBytes(fileId)
                });

            return CreateDatagram(endPoint,
                CommandType.GetFileInfo,
                packId,
                specificData,
                dataParameters);
        }

        public IDatagram CreateExecuteFileRequest(IPEndPoint endPoint, byte packId, uint slotNumber, uint fileId, CommunicationDataParameters dataParameters = null)
        {
            var specificData = DeviceExtension.ConcatArrays(new[]
                {
                    BitConverterEx.ToBytes(slotNumber),
                    BitConverterEx.ToBytes(fileId)
                });

            return CreateDatagram(endPoint,
                CommandType.ExecuteFile,
                packId,
                specificData,
                dataParameters);
        }

        public IDatagram CreateDeleteFileRequest(IPEndPoint endPoint, byte packId, uint slotNumber, uint fileId, CommunicationDataParameters dataParameters = null)
        {
            var specificData = DeviceExtension.ConcatArrays(new[]
                {
                    BitConverterEx.ToBytes(slotNumber),
                    BitConverterEx.ToBytes(fileId)
                });

            return CreateDatagram(endPoint,
                CommandType.DeleteFile,
                packId,
                specificData,
                dataParameters);
        }

        /// <summary>
        /// The payload is the slot number alone, 4 bytes.
        /// </summary>
        public IDatagram CreateGetFileListRequest(IPEndPoint endPoint, byte packId, uint slotNumber, CommunicationDataParameters dataParameters = null)
        {
            var specificData = BitConverterEx.ToBytes(slotNumber);

            return CreateDatagram(endPoint,
                CommandType.GetFileList,
                packId,
                specificData,
                dataParameters);
        }

        public IDatagram CreateRestartRequest(IPEndPoint endPoint, byte packId, CommunicationDataParameters dataParameters = null)
        {
            return CreateDatagram(endPoint,
                CommandType.Restart,
                packId,
                new byte[] { },
                dataParameters);
        }

        /// <summary>
        /// Parses the reply to a parameter write: a leading uint handle, then byte pairs of
        /// parameter key and status until the buffer is exhausted. A repeated key keeps its first
        /// status; for example, pairs (3,0),(3,1) yield {3: status 0}.
        /// </summary>
        public System.Collections.Generic.Dictionary<byte, DatagramStatus> PackageToWriteParamsResult(IDatagram datagram)
        {
            System.Collections.Generic.Dictionary<byte, DatagramStatus> statuses;

            statuses = new System.Collections.Generic.Dictionary<byte, DatagramStatus>();
            var handle = BitConverterEx.GetUInt32(datagram.Data);
            while (datagram.Data.UnreadLength > 0)
            {
                var paramKey = BitConverterEx.GetByte(datagram.Data);
                var paramValue = BitConverterEx.GetByte(datagram.Data);
                if (!statuses.ContainsKey(paramKey))
                {
                    statuses.Add(paramKey, (DatagramStatus)paramValue);
                }
            }

            return statuses;
        }

        /// <summary>
        /// When the requested start is already past, the game starts now and the duration shrinks
        /// by the delay. For example, start 10:00:00, now 10:00:30 and duration 10 min give start
        /// 10:00:30 and duration 570 s. startTime is compared to UtcNow, so it is expected in UTC.
        /// </summary>
        public virtual IDatagram CreateStartGameRequest(IPEndPoint endPoint, byte packId, Guid gameId, DateTime startTime, TimeSpan gameDuration, CommunicationDataParameters dataParameters = null)
        {
            var realGameStart = startTime;
            var realGameDuration = gameDuration;
            var now = DateTime.UtcNow;
            if (now > realGameStart)
            {
                realGameStart = now;
                realGameDuration -= realGameStart - startTime;
            }

            // The start is sent in the form produced by ToIntSecondsForTransfer; the duration is
            // sent as whole seconds truncated to a uint.
            var startGame = realGameStart.ToUniversalTime().ToIntSecondsForTransfer();
            var duration = (uint)realGameDuration.TotalSeconds;

            byte[] specificData = DeviceExtension.ConcatArrays(new[]
                {
                    gameId.ToByteArray(),
                    BitConverterEx.ToBytes(startGame),
                    BitConverterEx.ToBytes(duration)
                });
            return CreateDatagram(endPoint, CommandType.StartGame,
                packId, specificData, dataParameters);

        }
        public IDatagram CreateStopGameRequest(IPEndPoint endPoint, byte packId, CommunicationDataParameters dataParameters = null)
        {
            return CreateDatagram(endPoint,
                CommandType.StopGame,
                packId,
                new byte[] { },
                dataParameters);
        }

        public virtual IDatagram CreatePauseRequest(IPEndPoint endPoint, byte packId, bool pause, CommunicationDataParameters dataParameters = null)
        {
            var data = BitConverterEx.ToBytes(pause);
            return CreateDatagram(endPoint, CommandType.Pause, packId, data, dataParameters);
        }

        public IDatagram CreateClearStatRequest(IPEndPoint endPoint, byte packId, CommunicationDataParameters dataParameters = null)
        {
            return CreateDatagram(endPoint,
                CommandType.ClearStatistic,
                packId,
                new byte[] { },
                dataParameters);
        }

        /// <summary>
        /// Common builder: it appends serialized parameters after specificData when given and tags
        /// the DatagramV11 with this factory's ApplicableVersion, so a subclass's datagrams carry
        /// its own version.
        /// </summary>
        protected IDatagram CreateDatagram(IPEndPoint endPoint,
            CommandType commandType,
            byte packId,
            byte[] specificData,
            CommunicationDataParameters dataParameters)
        {
            var data = specificData;
            if (dataParameters != null)
            {
                data = DeviceExtension.ConcatArrays(new[] { specificData, dataParameters.ToBytes() });
            }

            var datagram = new DatagramV11(ApplicableVersion,
                endPoint,
                commandType,
                packId,
                new ByteBuffer(data));
            return datagram;
        }
        /// <summary>
        /// Wraps received bytes with no command; ReadResponsePackage builds the same datagram
        /// inline.
        /// </summary>
        public IDatagram CreateDatagram(IPEndPoint endPoint, byte[] buffer)
        {
            var datagram = new DatagramV11(ApplicableVersion, endPoint, new ByteBuffer(buffer));

            return datagram;
        }
    }
}
