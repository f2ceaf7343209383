using System;
using System.Net;
using ObreFen.Common;
using ObreFen.Common.Extensions;
using System.Linq;

namespace ObreFen.Server
{
    /// <summary>
    /// Represents datagram v1.0
    /// </summary>
    public class DatagramV10 : IDatagram, ICloneable
    {
        private static readonly int HeaderLength = 8; //4+1+1+1+1 = 8

        public DatagramV10()
        {
        }

        public DatagramV10(ProtocolVersion version, IPEndPoint endPoint, CommandTypeLegacy commandType, byte packId,  ByteBuffer data)
        {
            this.Version = version;
            this.EndPoint = endPoint;

            this.Magic = version.Magic;
            this.CommandType = commandType;
            this.Owner = 0;
            this.PackId = packId;
            this.Status = DatagramStatus.InProgress;
            this.Data = data;

            this.ReceivedTime = DateTime.Now;
            this.ReceivedFileTimeUtc = DateTime.UtcNow.ToFileTimeUtc();
            this.Success = true;
        }

        /// <summary>
        /// Parse buffer received from UDP client to the datagram instance
        /// </summary>
        /// <param name="version">Protocol specific parameters</param>
        /// <param name="endPoint">The endpoint from which we got this packet</param>
        /// <param name="buffer">The data received from UDP client</param>
        public DatagramV10(ProtocolVersion version, IPEndPoint endPoint, ByteBuffer buffer)
        {
            this.SourceData = buffer.GetData();
            this.Version = version;

            uint magic = BitConverterEx.GetUInt32(buffer);

            if (buffer.Length >= HeaderLength && magic == version.Magic)
            {
                this.EndPoint = endPoint;
                this.Magic = magic;
                this.CommandType = (CommandTypeLegacy)BitConverterEx.GetByte(buffer);
                this.Owner = BitConverterEx.GetByte(buffer);
                this.PackId = BitConverterEx.GetByte(buffer);
                this.Status = (DatagramStatus)BitConverterEx.GetByte(buffer);
                this.Data = new ByteBuffer(buffer.GetUnreadData());
                this.ReceivedTime = DateTime.Now;
                this.ReceivedFileTimeUtc = DateTime.UtcNow.ToFileTimeUtc();
                this.Success = true;
            }
        }

        /// <summary>
        /// The protocol version specific parameters
        /// </summary>
        public ProtocolVersion Version { get; private set; }
        /// <summary>
        /// Magic header
        /// </summary>
        public uint Magic { get; private set; }
        /// <summary>
        /// Type of datagram
        /// </summary>
        public CommandTypeLegacy CommandType { get; private set; }
        /// <summary>
        /// Owner of the source client, indicates that they match or not
        /// </summary>
        public byte Owner { get; private set; }
        /// <summary>
        /// For datagrams, a packet identifier, at the request and response should match
        /// </summary>
        public byte PackId { get; private set; }
        /// <summary>
        /// Current datagram data
        /// </summary>
        public ByteBuffer Data { get; private set; }
        /// <summary>
        /// End point from which we got this datagram
        /// </summary>
        public IPEndPoint EndPoint { get; private set; }
        /// <summary>
        /// Parse datagram from buffer status 
        /// </summary>
        public DatagramStatus Status { get; private set; } = DatagramStatus.ParseFail;
        /// <summary>
        /// Whether this datagram parsed successfully
        /// </summary>
        public bool Success { get; private set; }
        /// <summary>
        /// Time, when this datagram received
        /// </summary>
        public DateTime ReceivedTime { get; private set; }
        public long ReceivedFileTimeUtc { get; private set; }

        /// <summary>
        /// Length of the current datagram
        /// </summary>
        public int Length => this.ToBytes()?.Length ?? 0;

        /// <summary>
        /// Whether this datagram is an Info package
        /// </summary>
        public bool IsInfoPackage => this.CommandType == CommandTypeLegacy.Info;
        /// <summary>
        /// Whether this datagram is a Sync package
        /// </summary>
        public bool IsSyncPackage => this.CommandType == CommandTypeLegacy.Sync;
        /// <summary>
        /// Whether this datagram is a Write-File package
        /// </summary>
        public bool IsWriteFilePackage => this.CommandType == CommandTypeLegacy.Write;
        /// <summary>
        /// Whether this datagram is a Create-File package
        /// </summary>
        public bool IsCreateFilePackage => this.CommandType == CommandTypeLegacy.Write;
        /// <summary>
        /// Whether this datagram is of an Undefined type
        /// </summary>
        public bool IsPackageUndefined => this.CommandType == CommandTypeLegacy.Undefined;

        /// <summary>
        /// Returns datagram object with error-code (parse error will be 255)
        /// </summary>
        public static IDatagram Fail
        {
            get
            {
                IDatagram result = new DatagramV10
                {
                    Status = DatagramStatus.ParseFail,
                    CommandType = CommandTypeLegacy.Undefined
                };

                return result;
            }
        }

        public byte[] SourceData { get; private set; }

        public override string ToString()
        {
            return $"end-point: {this.EndPoint}, command-type: {this.CommandType}, owner: {this.Owner}, "
                   + $"pack-id: {this.PackId}, status: {this.Status}, data-length: {this.Data?.Length ?? 0}";
        }

        public string ToDebugString()
        {
            return this.ToBytes().ToHexString(" ");
        }

        /// <summary>
        /// Returns CommandType string value
        /// </summary>
        /// <returns></returns>
        public string GetDatagramTypeDescription() => this.CommandType.ToString();

        public byte[] ToBytes()
        {
            byte[] bytes = DeviceExtension.ConcatArrays(
                BitConverterEx.ToBytes(this.Magic),
                new[] {(byte)this.CommandType, this.Owner, this.PackId, (byte)this.Status},
                this.Data?.GetData()
            );

            return bytes;
        }

        /// <summary>
        /// Returns array of bytes converted into ByteBuffer
        /// </summary>
        /// <returns></returns>
        public ByteBuffer ToByteBuffer() => new ByteBuffer(this.ToBytes());

        /// <summary>
        /// Compare this datagram to the another
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool EqualsTo(IDatagram other)
        {
            if (this.Version != other.Version)
            {
                return false;
            }

            var otherV10 = (DatagramV10)other;

            return this.Magic == otherV10.Magic &&
                   this.Owner == otherV10.Owner &&
                   this.PackId == otherV10.PackId &&
                   this.CommandType == otherV10.CommandType &&
                   this.EndPoint.Equals(otherV10.EndPoint);
        }

        public object Clone() => new DatagramV10()
        {
            CommandType = this.CommandType,
            Data = this.Data,
            EndPoint = this.EndPoint,
            Magic = this.Magic,
            Owner = this.Owner,
            PackId = this.PackId,
            ReceivedTime = this.ReceivedTime,
            ReceivedFileTimeUtc = this.ReceivedFileTimeUtc,
            SourceData = this.SourceData,
            Status = this.Status,
            Success = this.Success,
            Version = this.Version,
        };
    }

    /// <summary>
    /// Represents datagram v1.1
    /// </summary>
    public class DatagramV11 : IDatagram, ICloneable
    {
        private static readonly int HeaderLength = 4; //2+1+1 = 4

        public DatagramV11()
        {
        }

        public DatagramV11(ProtocolVersion version, IPEndPoint endPoint, CommandType commandType, byte packId, ByteBuffer data)
        {
            this.Version = version;
            this.EndPoint = endPoint;

            this.Magic = version.Magic;
            this.CommandType = commandType;
            this.Status = DatagramStatus.InProgress;
            this.Data = data;

            this.ReceivedTime = DateTime.Now;
            this.ReceivedFileTimeUtc = DateTime.UtcNow.ToFileTimeUtc();
            this.Success = true;
        }

        /// <summary>
        /// Parse buffer received from UDP client to the datagram instance
        /// </summary>
        /// <param name="version">Protocol specific parameters</param>
        /// <param name="endPoint">The endpoint from which we got this packet</param>
        /// <param name="buffer">The data received from UDP client</param>
        public DatagramV11(ProtocolVersion version, IPEndPoint endPoint, ByteBuffer buffer)
        {
            this.SourceData = buffer.GetData();
            this.Version = version;
            
            ushort magic = BitConverterEx.GetUInt16(buffer);

            if (buffer.Length >= HeaderLength && magic == version.Magic)
            {
                this.EndPoint = endPoint;
                this.Magic = magic;
                this.CommandType = (CommandType)BitConverterEx.GetByte(buffer);
                this.Status = (DatagramStatus)BitConverterEx.GetByte(buffer);
                this.Data = new ByteBuffer(buffer.GetUnreadData());
                this.Success = true;
                this.ReceivedTime = DateTime.Now;
                this.ReceivedFileTimeUtc = DateTime.UtcNow.ToFileTimeUtc();
            }
        }

        /// <summary>
        /// The protocol version specific parameters
        /// </summary>
        public ProtocolVersion Version { get; private set; }
        /// <summary>
        /// Magic header
        /// </summary>
        public uint Magic { get; private set; }
        /// <summary>
        /// Type of datagram
        /// </summary>
        public CommandType CommandType { get; private set; }
        /// <summary>
        /// Current datagram data
        /// </summary>
        public ByteBuffer Data { get; private set; }
        /// <summary>
        /// End point from which we got this datagram
        /// </summary>
        public IPEndPoint EndPoint { get; private set; }
        /// <summary>
        /// Parse datagram from buffer status 
        /// </summary>
        public DatagramStatus Status { get; private set; } = DatagramStatus.ParseFail;
        /// <summary>
        /// Whether this datagram parsed successfully
        /// </summary>
        public bool Success { get; private set; }
        /// <summary>
        /// Time, when this datagram received
        /// </summary>
        public DateTime ReceivedTime { get; private set; }
        public long ReceivedFileTimeUtc { get; private set; }

        /// <summary>
        /// Length of the current datagram
        /// </summary>
        public int Length => this.ToBytes()?.Length ?? 0;

        /// <summary>
        /// Whether this datagram is an Info package
        /// </summary>
        public bool IsInfoPackage => this.CommandType == CommandType.Info;
        /// <summary>
        /// Whether this datagram is a Sync package
        /// </summary>
        public bool IsSyncPackage => this.CommandType == CommandType.Sync;
        /// <summary>
        /// Whether this datagram is a Write-File package
        /// </summary>
        public bool IsWriteFilePackage => this.CommandType == CommandType.WriteFile;
        /// <summary>
        /// Whether this datagram is a Create-File package
        /// </summary>
        public bool IsCreateFilePackage => this.CommandType == CommandType.CreateFile;
        /// <summary>
        /// Whether this datagram is of an Undefined type
        /// </summary>
        public bool IsPackageUndefined => this.CommandType == CommandType.Undefined;

        /// <summary>
        /// Returns datagram object with error-code (parse error will be 255)
        /// </summary>
        public static IDatagram Fail
        {
            get
            {
                IDatagram result = new DatagramV11
                {
                    Status = DatagramStatus.ParseFail,
                    CommandType = CommandType.Undefined
                };

                return result;
            }
        }

        public byte[] SourceData { get; private set; }

        public override string ToString()
        {
            return $"end-point: {this.EndPoint}, command-type: {this.CommandType}, "
                   + $"status: {this.Status}, data-length: {this.Data?.Length ?? 0}, data: {this.Data}";
        }

        /// <summary>
        /// Returns CommandType string value
        /// </summary>
        /// <returns></returns>
        public string GetDatagramTypeDescription() => this.CommandType.ToString();

        public string ToDebugString()
        {
            var arrayBytes = this.ToBytes();
            var tips = "";
            if (arrayBytes.Length > 100)
            {
                tips = "...";
                arrayBytes = arrayBytes.Take(100).ToArray();
            }

            return arrayBytes.ToHexString(" ")+ tips;
        }

        public byte[] ToBytes()
        {
            byte[] bytes = BitConverterEx.ToBytes((ushort)this.Magic)
                .Concat(new[] { (byte)this.CommandType, (byte)this.Status })
                .Concat(this.Data?.GetData() ?? new byte[0]).ToArray();

            return bytes;
        }

        /// <summary>
        /// Returns array of bytes converted into ByteBuffer
        /// </summary>
        /// <returns></returns>
        public ByteBuffer ToByteBuffer() => new ByteBuffer(this.ToBytes());

        /// <summary>
        /// Compare this datagram to the another
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool EqualsTo(IDatagram other)
        {
            if (this.Version != other.Version)
            {
                return false;
            }

            var otherV11 = (DatagramV11)other;

            return this.Magic == otherV11.Magic &&
                   this.CommandType == otherV11.CommandType &&
                   this.EndPoint.Equals(otherV11.EndPoint);
        }

        public object Clone() => new DatagramV11()
        {
            CommandType = this.CommandType,
            Data = this.Data,
            EndPoint = this.EndPoint,
            Magic = this.Magic,
            ReceivedTime = this.ReceivedTime,
            ReceivedFileTimeUtc = this.ReceivedFileTimeUtc,
            SourceData = this.SourceData,
            Status = this.Status,
            Success = this.Success,
            Version = this.Version,
        };
    }

    /// <summary>
    /// Represents datagram v1.1 for Mobile-devices
    /// </summary>
    public class DatagramMobile : IDatagram, ICloneable
    {
        private static readonly int HeaderLength = 4; //2+1+1 = 4

        public DatagramMobile()
        {
        }

        public DatagramMobile(ProtocolVersion version, IPEndPoint endPoint, MobileCommandType commandType, DatagramStatus status, ByteBuffer data)
        {
            this.Version = version;
            this.EndPoint = endPoint;

            this.Magic = version.Magic;
            this.CommandType = commandType;
            this.Status = status;
            this.Data = data;

            this.ReceivedTime = DateTime.Now;
            this.ReceivedFileTimeUtc = DateTime.UtcNow.ToFileTimeUtc();
            this.Success = true;
        }

        /// <summary>
        /// Parse buffer received from UDP client to the datagram instance
        /// </summary>
        /// <param name="version">Protocol specific parameters</param>
        /// <param name="endPoint">The endpoint from which we got this packet</param>
        /// <param name="buffer">The data received from UDP client</param>
        public DatagramMobile(ProtocolVersion version, IPEndPoint endPoint, ByteBuffer buffer)
        {
            this.SourceData = buffer.GetData();
            this.Version = version;

            ushort magic = BitConverterEx.GetUInt16(buffer);

            if (buffer.Length >= HeaderLength && magic == version.Magic)
            {
                this.EndPoint = endPoint;
                this.Magic = magic;
                this.CommandType = (MobileCommandType)BitConverterEx.GetByte(buffer);
                this.Status = (DatagramStatus)BitConverterEx.GetByte(buffer);
                this.Data = new ByteBuffer(buffer.GetUnreadData());
                this.Success = true;
                this.ReceivedTime = DateTime.Now;
                this.ReceivedFileTimeUtc = DateTime.UtcNow.ToFileTimeUtc();
            }
        }

        /// <summary>
        /// The protocol version specific parameters
        /// </summary>
        public ProtocolVersion Version { get; private set; }
        /// <summary>
        /// Magic header
        /// </summary>
        public uint Magic { get; private set; }
        /// <summary>
        /// Type of datagram
        /// </summary>
        public MobileCommandType CommandType { get; private set; }
        /// <summary>
        /// Current datagram data
        /// </summary>
        public ByteBuffer Data { get; private set; }
        /// <summary>
        /// End point from which we got this datagram
        /// </summary>
        public IPEndPoint EndPoint { get; private set; }
        /// <summary>
        /// Parse datagram from buffer status 
        /// </summary>
        public DatagramStatus Status { get; private set; } = DatagramStatus.ParseFail;
        /// <summary>
        /// Whether this datagram parsed successfully
        /// </summary>
        public bool Success { get; private set; }
        /// <summary>
        /// Time, when this datagram received
        /// </summary>
        public DateTime ReceivedTime { get; private set; }
        public long ReceivedFileTimeUtc { get; private set; }

        /// <summary>
        /// Length of the current datagram
        /// </summary>
        public int Length => this.ToBytes()?.Length ?? 0;

        /// <summary>
        /// Whether this datagram is an Info package
        /// </summary>
        public bool IsInfoPackage => this.CommandType == MobileCommandType.Info;
        /// <summary>
        /// Whether this datagram is a Sync package
        /// </summary>
        public bool IsSyncPackage => this.CommandType == MobileCommandType.Sync;
        /// <summary>
        /// Whether this datagram is a Write-File package
        /// </summary>
        public bool IsWriteFilePackage => false;
        /// <summary>
        /// Whether this datagram is a Create-File package
        /// </summary>
        public bool IsCreateFilePackage => false;
        /// <summary>
        /// Whether this datagram is of an Undefined type
        /// </summary>
        public bool IsPackageUndefined => this.CommandType == MobileCommandType.Undefined;

        /// <summary>
        /// Returns datagram object with error-code (parse error will be 255)
        /// </summary>
        public static IDatagram Fail
        {
            get
            {
                IDatagram result = new DatagramMobile
                {
                    Status = DatagramStatus.ParseFail,
                    CommandType = MobileCommandType.Undefined
                };

                return result;
            }
        }

        public byte[] SourceData { get; private set; }

        public override string ToString()
        {
            return $"end-point: {this.EndPoint}, command-type: {this.CommandType}, "
                   + $"status: {this.Status}, data-length: {this.Data?.Length ?? 0}, data: {this.Data}";
        }

        /// <summary>
        /// Returns CommandType string value
        /// </summary>
        /// <returns></returns>
        public string GetDatagramTypeDescription() => this.CommandType.ToString();

        public string ToDebugString()
        {
            return this.ToBytes().ToHexString(" ");
        }

        public byte[] ToBytes()
        {
            byte[] bytes = BitConverterEx.ToBytes((ushort)this.Magic)
                .Concat(new[] { (byte)this.CommandType, (byte)this.Status })
                .Concat(this.Data?.GetData() ?? new byte[0]).ToArray();

            return bytes;
        }

        /// <summary>
        /// Returns array of bytes converted into ByteBuffer
        /// </summary>
        /// <returns></returns>
        public ByteBuffer ToByteBuffer() => new ByteBuffer(this.ToBytes());

        /// <summary>
        /// Compare this datagram to the another
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool EqualsTo(IDatagram other)
        {
            if (this.Version != other.Version)
            {
                return false;
            }

            var otherV11 = (DatagramMobile)other;

            return this.Magic == otherV11.Magic &&
                   this.CommandType == otherV11.CommandType &&
                   this.EndPoint.Equals(otherV11.EndPoint);
        }

        public object Clone() => new DatagramMobile()
        {
            CommandType = this.CommandType,
            Data = this.Data,
            EndPoint = this.EndPoint,
            Magic = this.Magic,
            ReceivedTime = this.ReceivedTime,
            ReceivedFileTimeUtc = this.ReceivedFileTimeUtc,
            SourceData = this.SourceData,
            Status = this.Status,
            Success = this.Success,
            Version = this.Version,
        };
    }
}
