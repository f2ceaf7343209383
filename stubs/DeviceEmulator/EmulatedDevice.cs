/*
 * Stand-in for a game device on the network: a V1.1 (or V1.1.1) weapon set (Complex) or field
 * device (DigitalFlag), a V1.0 device, or the players' phone app. It announces itself (Info) to
 * the server's port on 127.0.0.1 until it is registered, and again when the server falls silent,
 * and answers every request from its own state: slots and parameter values, server control,
 * games with their statistic records, the games list, pause, files (V1.1 pulls them from the
 * server by offset, V1.0 takes numbered blocks). The phone pings the server once registered and
 * can ask it things (bind to a device, ...); it announces its name as the player's phone number.
 * Only loopback traffic.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObreFen.Common;
using ObreFen.Common.Extensions;
using ObreFen.Server;
using static ObreFen.Common.BitConverterEx;
using static ObreFen.Common.Extensions.DeviceExtension;
using P = ObreFen.Common.ParametersIdentity.Parameters;
using Group = ObreFen.Common.ParametersIdentity.ParametersGroupContainerType;
using SlotKind = ObreFen.Common.ParametersIdentity.SlotContainerType;

namespace ObreFen.DeviceEmulator
{
    public enum DeviceKind
    {
        Complex,
        Field,
        Legacy,
        Mobile
    }

    public class EmulatedDevice : IDisposable
    {
        private const int RECORDS_PER_DATAGRAM = 64;
        private const int LEGACY_ENTRIES_PER_DATAGRAM = 16;
        private static readonly TimeSpan ANNOUNCE_PERIOD = TimeSpan.FromSeconds(1);
        /// <summary>A registered device the server has not talked to for this long announces itself again.</summary>
        private static readonly TimeSpan SERVER_SILENCE = TimeSpan.FromSeconds(8);

        private readonly object _lock = new object();
        private readonly UdpClient _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly IPEndPoint _server;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly List<EmulatedSlot> _slots;
        private readonly List<EmulatedGame> _games = new List<EmulatedGame>();
        private readonly Dictionary<(uint Slot, uint File), byte[]> _files = new Dictionary<(uint, uint), byte[]>();
        private readonly ConcurrentDictionary<MobileCommandType, TaskCompletionSource<IDatagram>> _responses = new ConcurrentDictionary<MobileCommandType, TaskCompletionSource<IDatagram>>();
        private EmulatedGame _game;
        private FileUpload _upload;
        private DateTime _lastHeard;

        public EmulatedDevice(DeviceKind kind, PhysicalAddress macAddress, string name = "Emulated device", ProtocolVersion? version = null)
        {
            Kind = kind;
            MacAddress = macAddress;
            Name = name;
            Version = version ?? (kind == DeviceKind.Legacy ? ProtocolVersion.V10 : kind == DeviceKind.Mobile ? ProtocolVersion.V11_Mobile : ProtocolVersion.V11);
            _server = new IPEndPoint(IPAddress.Loopback, Version.Port);
            _slots = kind == DeviceKind.Field ? FieldSlots() : kind == DeviceKind.Legacy ? LegacySlots() : ComplexSlots();
        }

        public event Action<string> Log;

        public DeviceKind Kind { get; }
        public PhysicalAddress MacAddress { get; }
        public string Name { get; }
        public ProtocolVersion Version { get; }
        public bool IsRegistered { get; private set; }
        public string PlayerName { get; private set; }
        public bool IsUnderServerControl { get; private set; }
        public bool IsPaused { get; private set; }
        public Guid? CurrentGameId => _game?.Id;
        public IReadOnlyDictionary<(uint Slot, uint File), byte[]> Files { get { lock (_lock) return new Dictionary<(uint, uint), byte[]>(_files); } }

        public void Start()
        {
            Task.Run(Receive);
            Task.Run(Announce);
        }

        public byte[] GetParameter(uint id)
        {
            lock (_lock)
                return _slots.SelectMany(s => s.Parameters).FirstOrDefault(x => x.Id == id)?.Value.ToArray();
        }

        /// <summary>Adds a statistic record to the running game; false when no game runs.</summary>
        public bool RecordEvent(DeviceEventType type, byte param0, byte param1, ushort param2)
        {
            lock (_lock)
            {
                if (_game == null)
                    return false;
                _game.Record(type, param0, param1, param2);
                return true;
            }
        }

        /// <summary>The phone sends a request and waits for the server's answer (null when none came).</summary>
        public IDatagram Request(MobileCommandType command, byte[] data, MobileCommandType response, int timeoutMs = 5000)
        {
            var wait = new TaskCompletionSource<IDatagram>(TaskCreationOptions.RunContinuationsAsynchronously);
            _responses[response] = wait;
            Send((byte)command, DatagramStatus.InProcess, data);
            return wait.Task.Wait(timeoutMs) ? wait.Task.Result : null;
        }

        public DatagramStatus? Bind(PhysicalAddress deviceId) => Request(MobileCommandType.BindPlayer, Mac8(deviceId), MobileCommandType.bindPlayerResp)?.Status;

        #region Network

        private async Task Announce()
        {
            while (!_cancellation.IsCancellationRequested)
            {
                if (IsRegistered && DateTime.UtcNow - _lastHeard > SERVER_SILENCE)
                    IsRegistered = false;
                if (!IsRegistered)
                    Send(1, DatagramStatus.InProgress, InfoData());
                else if (Kind == DeviceKind.Mobile)
                    Send((byte)MobileCommandType.KeepAlive, DatagramStatus.InProcess, new byte[0]);
                try
                {
                    await Task.Delay(ANNOUNCE_PERIOD, _cancellation.Token);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        private byte[] InfoData()
        {
            var typeIndex = Kind == DeviceKind.Field ? DeviceTypeIndex.DigitalFlag : Kind == DeviceKind.Mobile ? DeviceTypeIndex.MobilePlayer : DeviceTypeIndex.Complex;
            var serial = ToBytes(0x00010000u | (ushort)typeIndex);
            if (Kind == DeviceKind.Legacy)
                return ConcatArrays(ToBytes(Version.Code), serial, MacAddress.GetAddressBytes(), Encoding.UTF8.GetBytes(Name.PadRight(20, '\0')).Take(20).ToArray());
            if (Kind == DeviceKind.Mobile)
                return ConcatArrays(ToBytes(Version.Code), serial, Mac8(MacAddress), Guid.NewGuid().ToByteArray(), Name.ToBytes1251());
            return ConcatArrays(ToBytes(Version.Code), serial, Mac8(MacAddress), Guid.NewGuid().ToByteArray());
        }

        private static byte[] Mac8(PhysicalAddress address) => address.GetAddressBytes().Concat(new byte[8]).Take(8).ToArray();

        private async Task Receive()
        {
            while (!_cancellation.IsCancellationRequested)
            {
                try
                {
                    var packet = await _udp.ReceiveAsync(_cancellation.Token);
                    Handle(packet.Buffer);
                }
                catch (Exception e) when (!_cancellation.IsCancellationRequested)
                {
                    Log?.Invoke($"Datagram not handled: {e.Message}");
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>Sends a datagram built by the project's datagram class (status byte last in the header).</summary>
        private void Send(byte command, DatagramStatus status, byte[] data, IDatagram request = null)
        {
            byte[] bytes;
            switch (Kind)
            {
                case DeviceKind.Legacy:
                    bytes = new DatagramV10(Version, _server, (CommandTypeLegacy)command, (request as DatagramV10)?.PackId ?? 0, new ByteBuffer(data)).ToBytes();
                    bytes[7] = (byte)status;
                    break;
                case DeviceKind.Mobile:
                    bytes = new DatagramMobile(Version, _server, (MobileCommandType)command, status, new ByteBuffer(data)).ToBytes();
                    break;
                default:
                    bytes = new DatagramV11(Version, _server, (CommandType)command, 0, new ByteBuffer(data)).ToBytes();
                    bytes[3] = (byte)status;
                    break;
            }
            try
            {
                _udp.Send(bytes, bytes.Length, _server);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Handle(byte[] buffer)
        {
            var source = new ByteBuffer(buffer);
            IDatagram datagram = Kind == DeviceKind.Legacy ? new DatagramV10(Version, _server, source)
                : Kind == DeviceKind.Mobile ? new DatagramMobile(Version, _server, source)
                : (IDatagram)new DatagramV11(Version, _server, source);
            if (!datagram.Success)
                return;
            _lastHeard = DateTime.UtcNow;

            var status = DatagramStatus.Ok;
            var reply = new byte[0];
            var upload = _upload;
            byte command;
            lock (_lock)
            {
                CheckGameOver();
                switch (datagram)
                {
                    case DatagramV10 legacy:
                        command = (byte)legacy.CommandType;
                        status = HandleLegacy(legacy, ref reply);
                        break;
                    case DatagramMobile mobile:
                        command = (byte)mobile.CommandType;
                        if (!HandleMobile(mobile))
                            return;
                        break;
                    default:
                        var v11 = (DatagramV11)datagram;
                        command = (byte)v11.CommandType;
                        if (v11.CommandType == CommandType.WriteFile)
                        {
                            ReceiveFileChunk(v11.Data);
                            return;
                        }
                        status = HandleV11(v11, ref reply);
                        break;
                }
            }

            Log?.Invoke($"{datagram.GetDatagramTypeDescription()} -> {status}");
            Send(command, status, reply, datagram);
            if (datagram is DatagramV11 created && created.CommandType == CommandType.CreateFile && status == DatagramStatus.Ok && _upload != upload)
                PullFile();
        }

        #endregion

        #region Requests

        private DatagramStatus HandleV11(DatagramV11 request, ref byte[] reply)
        {
            var data = request.Data;
            switch (request.CommandType)
            {
                case CommandType.Registration:
                    IsRegistered = true;
                    break;
                case CommandType.Sync:
                case CommandType.Restart:
                    break;
                case CommandType.GetParamList:
                    reply = ConcatArrays(_slots.Select(s => s.Descriptors()).ToArray());
                    break;
                case CommandType.GetDeviceParam:
                    var slotNumber = GetUInt32(data);
                    reply = ConcatArrays(ToBytes(slotNumber), slotNumber < _slots.Count ? _slots[(int)slotNumber].Values() : new byte[0]);
                    break;
                case CommandType.SetDeviceParams:
                    reply = WriteParameters(data);
                    break;
                case CommandType.SetServerControl:
                    IsUnderServerControl = GetBoolean(data);
                    break;
                case CommandType.StartGame:
                    var gameId = GetGuid(data);
                    var start = GetInt32(data);
                    StartGame(gameId, Version == ProtocolVersion.V11_1 ? DateTime.UtcNow.AddMilliseconds(start).ToIntSecondsForTransfer() : start, GetUInt32(data));
                    break;
                case CommandType.StopGame:
                    FinishGame(EndGameReasonType.ServerCommand);
                    break;
                case CommandType.Pause:
                    IsPaused = GetBoolean(data);
                    break;
                case CommandType.GetGamesList:
                    reply = ConcatArrays(_games.Select(g => g.Header()).ToArray());
                    break;
                case CommandType.GetStatistic:
                    var statisticGameId = GetGuid(data);
                    return Statistic(_games.FirstOrDefault(g => g.Id == statisticGameId), GetUInt32(data), ref reply);
                case CommandType.ClearStatistic:
                    _games.RemoveAll(g => g != _game);
                    break;
                case CommandType.CreateFile:
                    // A repeated request (the server's retry of a late answer) keeps the upload under way.
                    var handle = GetUInt32(data);
                    if (_upload?.Handle != handle)
                        _upload = new FileUpload(handle, GetUInt32(data), GetUInt32(data), new byte[GetUInt32(data)]);
                    break;
                case CommandType.GetFileInfo:
                    if (!_files.TryGetValue((GetUInt32(data), GetUInt32(data)), out var file))
                        return DatagramStatus.Fail;
                    reply = ConcatArrays(ToBytes((uint)file.Length), ToBytes(Crc32(file)));
                    break;
                case CommandType.ExecuteFile:
                    return _files.ContainsKey((GetUInt32(data), GetUInt32(data))) ? DatagramStatus.Ok : DatagramStatus.Fail;
                case CommandType.DeleteFile:
                    return _files.Remove((GetUInt32(data), GetUInt32(data))) ? DatagramStatus.Ok : DatagramStatus.Fail;
                case CommandType.GetFileList:
                    var slot = GetUInt32(data);
                    reply = ConcatArrays(_files.Keys.Where(k => k.Slot == slot).Select(k => ToBytes(k.File)).ToArray());
                    break;
                default:
                    return DatagramStatus.Fail;
            }
            return DatagramStatus.Ok;
        }

        private DatagramStatus HandleLegacy(DatagramV10 request, ref byte[] reply)
        {
            var data = request.Data;
            switch (request.CommandType)
            {
                case CommandTypeLegacy.Registration:
                    IsRegistered = true;
                    return DatagramStatus.Ok;
                case CommandTypeLegacy.Sync:
                    return DatagramStatus.Ok;
                case CommandTypeLegacy.GetParamList:
                    var entries = _slots.SelectMany(s => s.LegacyEntries()).ToList();
                    var index = GetUInt16(data);
                    reply = ConcatArrays(entries.Skip(index).Take(LEGACY_ENTRIES_PER_DATAGRAM).ToArray());
                    return index + LEGACY_ENTRIES_PER_DATAGRAM >= entries.Count ? DatagramStatus.DatFinished : DatagramStatus.MoreData;
                case CommandTypeLegacy.ReadParams:
                    var parameters = _slots.SelectMany(s => s.Parameters).ToList();
                    var values = new List<byte[]>();
                    while (data.UnreadLength >= 2)
                    {
                        var handle = GetUInt16(data);
                        if (handle < parameters.Count)
                            values.Add(ConcatArrays(ToBytes(handle), new[] { (byte)DatagramStatus.DatFinished, (byte)parameters[handle].Value.Length }, parameters[handle].Value));
                    }
                    reply = ConcatArrays(values.ToArray());
                    return DatagramStatus.DatFinished;
                case CommandTypeLegacy.CreateFile:
                    data.SkipBytes(4);
                    var legacySlot = GetUInt32(data);
                    var legacyFile = GetUInt32(data);
                    data.SkipBytes(4);
                    _upload = new FileUpload(0, legacySlot, legacyFile, new byte[GetUInt32(data)]);
                    return DatagramStatus.Ok;
                case CommandTypeLegacy.WriteFile:
                    return ReceiveLegacyBlock(GetUInt32(data), data);
                default:
                    return DatagramStatus.Fail;
            }
        }

        /// <summary>Answers the server's requests to the phone; the server's answers complete the phone's own requests.</summary>
        private bool HandleMobile(DatagramMobile request)
        {
            var data = request.Data;
            switch (request.CommandType)
            {
                case MobileCommandType.registerReq:
                    data.SkipBytes(32);
                    PlayerName = data.UnreadLength > 0 ? data.GetBytes(GetByte(data)).ToString1251() : string.Empty;
                    IsRegistered = true;
                    return true;
                case MobileCommandType.startGameReq:
                    StartGame(GetGuid(data), DateTime.UtcNow.ToIntSecondsForTransfer(), 0);
                    return true;
                case MobileCommandType.stopGameReq:
                    FinishGame(EndGameReasonType.ServerCommand);
                    return true;
                default:
                    if (_responses.TryRemove(request.CommandType, out var wait))
                        wait.TrySetResult(request);
                    return false;
            }
        }

        private byte[] WriteParameters(ByteBuffer data)
        {
            var slotNumber = GetUInt32(data);
            var slot = slotNumber < _slots.Count ? _slots[(int)slotNumber] : null;
            var statuses = new List<byte[]> { ToBytes(slotNumber) };
            for (byte i = 0; data.UnreadLength >= 5; i++)
            {
                var id = GetUInt32(data);
                var value = data.GetBytes(GetByte(data));
                var parameter = slot?.Parameters.FirstOrDefault(x => x.Id == id);
                var status = parameter == null ? DatagramStatus.PMNOT_FOUND_OLD : parameter.Accepts(value) ? DatagramStatus.Ok : DatagramStatus.Fail;
                if (status == DatagramStatus.Ok)
                    parameter.Value = value;
                statuses.Add(new[] { i, (byte)status });
            }
            return ConcatArrays(statuses.ToArray());
        }

        #endregion

        #region Games

        private (ushort PlayerId, TeamValue Team) Player()
        {
            var id = GetParameter((uint)(Kind == DeviceKind.Field ? P.DevicePlayerId : P.PlayerId));
            var team = GetParameter((uint)(Kind == DeviceKind.Field ? P.GamePlayerTeam : P.TeamColor));
            return (id?.Length == 2 ? BitConverter.ToUInt16(id, 0) : (ushort)0, team?.Length == 1 ? (TeamValue)team[0] : TeamValue.None);
        }

        /// <summary>A repeated start of the running game (the server's retry of a late answer) keeps it.</summary>
        private void StartGame(Guid gameId, int start, uint duration)
        {
            if (_game?.Id == gameId)
                return;
            FinishGame(EndGameReasonType.ServerCommand);
            _game = new EmulatedGame(gameId, start, duration);
            _games.Add(_game);
            var (playerId, team) = Player();
            _game.Record(DeviceEventType.StartGame, (byte)team, 0, playerId);
        }

        private void FinishGame(EndGameReasonType reason)
        {
            if (_game == null)
                return;
            var (playerId, team) = Player();
            _game.Record(DeviceEventType.StopGame, (byte)team, (byte)reason, playerId);
            _game = null;
        }

        private void CheckGameOver()
        {
            if (_game != null && _game.Duration > 0 && DateTime.UtcNow - _game.StartedAt > TimeSpan.FromSeconds(_game.Duration))
                FinishGame(EndGameReasonType.TimeOver);
        }

        private static DatagramStatus Statistic(EmulatedGame game, uint startRecord, ref byte[] reply)
        {
            var records = game?.Records.Skip((int)startRecord).Take(RECORDS_PER_DATAGRAM).ToArray() ?? new byte[0][];
            reply = ConcatArrays(records);
            return game != null && startRecord + records.Length < game.Records.Count ? DatagramStatus.MoreData : DatagramStatus.Ok;
        }

        private class EmulatedGame
        {
            public EmulatedGame(Guid id, int start, uint duration)
            {
                Id = id;
                Start = start;
                Duration = duration;
            }

            public Guid Id { get; }
            /// <summary>Seconds since 2000-03-01 (UTC).</summary>
            public int Start { get; }
            public uint Duration { get; }
            public DateTime StartedAt { get; } = DateTime.UtcNow;
            public List<byte[]> Records { get; } = new List<byte[]>();

            public void Record(DeviceEventType type, byte param0, byte param1, ushort param2)
            {
                var time = (uint)(DateTime.UtcNow - StartedAt).TotalMilliseconds;
                Records.Add(ConcatArrays(new[] { (byte)((param0 << 4) | (byte)type), param1 }, ToBytes(param2), ToBytes(time)));
            }

            public byte[] Header() => ConcatArrays(Id.ToByteArray(), ToBytes(Start), ToBytes(Duration), ToBytes((uint)Records.Count));
        }

        #endregion

        #region Files

        private void PullFile()
        {
            FileUpload upload;
            lock (_lock)
            {
                upload = _upload;
                if (upload == null)
                    return;
                if (upload.Received >= upload.Data.Length)
                {
                    _files[(upload.Slot, upload.File)] = upload.Data;
                    _upload = null;
                }
            }
            var finished = upload.Received >= upload.Data.Length;
            Send((byte)CommandType.WriteFile, finished ? DatagramStatus.DatFinished : DatagramStatus.InProgress, ConcatArrays(ToBytes(upload.Handle), ToBytes((uint)upload.Received)));
        }

        private void ReceiveFileChunk(ByteBuffer data)
        {
            var upload = _upload;
            if (upload == null || GetUInt32(data) != upload.Handle)
                return;
            var offset = (int)GetUInt32(data);
            var chunk = data.GetUnreadData();
            if (offset != upload.Received || offset + chunk.Length > upload.Data.Length)
                return;
            Array.Copy(chunk, 0, upload.Data, offset, chunk.Length);
            upload.Received += chunk.Length;
            Task.Run(PullFile);
        }

        /// <summary>V1.0: the server pushes numbered blocks; each is acknowledged, a repeated one again.</summary>
        private DatagramStatus ReceiveLegacyBlock(uint block, ByteBuffer data)
        {
            var upload = _upload;
            if (upload == null || block > upload.Handle + 1)
                return DatagramStatus.Fail;
            data.SkipBytes(4);
            var chunk = data.GetUnreadData();
            if (block == upload.Handle + 1 && upload.Received + chunk.Length <= upload.Data.Length)
            {
                Array.Copy(chunk, 0, upload.Data, upload.Received, chunk.Length);
                upload.Received += chunk.Length;
                upload.Handle = block;
            }
            if (upload.Received >= upload.Data.Length)
            {
                _files[(upload.Slot, upload.File)] = upload.Data;
                _upload = null;
            }
            return DatagramStatus.DatFinished;
        }

        private static uint Crc32(byte[] data)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in data)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                    crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
            }
            return ~crc;
        }

        private class FileUpload
        {
            public FileUpload(uint handle, uint slot, uint file, byte[] data)
            {
                Handle = handle;
                Slot = slot;
                File = file;
                Data = data;
            }

            public uint Handle { get; set; }
            public uint Slot { get; }
            public uint File { get; }
            public byte[] Data { get; }
            public int Received { get; set; }
        }

        #endregion

        #region Slots and parameters

        private List<EmulatedSlot> ComplexSlots() => new List<EmulatedSlot>
        {
            new EmulatedSlot(SlotKind.RepeaterSlot, Group.DeviceInfo, Info(),
                Group.Preset, Rw(P.PlayerId, 2, 1), Rw(P.TeamColor, 1, (byte)TeamValue.Red), Rw(P.StartXP, 2, 100), Rw(P.LivesCount, 1, 0), Rw(P.VampireMode, 1, 0), Rw(P.TeamMask, 1, 0x3F)),
            new EmulatedSlot(SlotKind.ClientSlot, Group.DeviceInfo, Ro(P.VersionFirmware, 4, 0x0B030000), Ro(P.SlotState, 1, (byte)SlotState.Connected), Rw(P.WeaponType, 1, 1),
                Group.IndividualConfiguratution, Rw(P.BulletDamage, 2, 25), Rw(P.CartridgesCount, 2, 10), Rw(P.BulletsInCartridgeCount, 2, 30), Rw(P.MaximumBulletsCount, 2, 300))
        };

        private List<EmulatedSlot> FieldSlots() => new List<EmulatedSlot>
        {
            new EmulatedSlot(SlotKind.GpioSlot, Group.Device, Info(), Rw(P.GameType, 1, 0), Rw(P.DevicePlayerId, 2, (ushort)(100 + MacAddress.GetAddressBytes().Last())),
                Group.LogicalDevicesCollection, Rw(P.GamePlayerTeam, 1, (byte)TeamValue.None),
                Group.LogicalDevicesCollection, Rw(P.GameId, 2, 0), Rw(P.FlagsCount, 1, 1))
        };

        private List<EmulatedSlot> LegacySlots() => new List<EmulatedSlot>
        {
            new EmulatedSlot(SlotKind.RepeaterSlot, new EmulatedParameter((uint)Identity.SerialNumber, 1, false, false, true, MacAddress.GetAddressBytes()),
                Ro((P)Identity.BatteryLevel, 1, 90), Ro((P)Identity.Rssi, 1, 60), Ro((P)Identity.SlotState, 1, 0))
        };

        private object[] Info() => new object[]
        {
            new EmulatedParameter((uint)P.SerialNumber, 1, false, false, true, MacAddress.GetAddressBytes()),
            Ro(P.VersionFirmware, 4, 0x0B030000), Ro(P.VersionHardware, 4, 0x00010000), Ro(P.BatteryLevel, 1, 100),
            new EmulatedParameter((uint)P.Rssi, 1, true, false, false, new[] { unchecked((byte)-40) }), Ro(P.SlotState, 1, (byte)SlotState.Connected),
            new EmulatedParameter((uint)P.DeviceName, 1, false, true, true, Name.ToBytes1251())
        };

        private static EmulatedParameter Ro(P id, byte length, long value) => new EmulatedParameter((uint)id, length, false, false, false, BitConverter.GetBytes(value).Take(length).ToArray());

        private static EmulatedParameter Rw(P id, byte length, long value) => new EmulatedParameter((uint)id, length, false, true, false, BitConverter.GetBytes(value).Take(length).ToArray());

        private class EmulatedParameter
        {
            public EmulatedParameter(uint id, byte length, bool signed, bool writable, bool isArray, byte[] value)
            {
                Id = id;
                Length = length;
                Flags = (byte)((length & 0x1F) | (signed ? 0x20 : 0) | (writable ? 0x40 : 0) | (isArray ? 0x80 : 0));
                Writable = writable;
                IsArray = isArray;
                Value = value;
            }

            public uint Id { get; }
            public byte Length { get; }
            public byte Flags { get; }
            public bool Writable { get; }
            public bool IsArray { get; }
            public byte[] Value { get; set; }

            public bool Accepts(byte[] value) => Writable && (IsArray ? value.Length % Length == 0 : value.Length == Length);
        }

        /// <summary>A slot: its container type, then group markers and parameters in wire order.</summary>
        private class EmulatedSlot
        {
            private readonly List<object> _items;

            public EmulatedSlot(SlotKind type, params object[] items)
            {
                Type = type;
                _items = items.SelectMany(x => x is object[] list ? list : new[] { x }).ToList();
            }

            public SlotKind Type { get; }
            public IEnumerable<EmulatedParameter> Parameters => _items.OfType<EmulatedParameter>();

            public byte[] Descriptors() => ConcatArrays(new[] { ToBytes((uint)Type), new byte[1] }
                .Concat(_items.Select(x => x is EmulatedParameter p ? ConcatArrays(ToBytes(p.Id), new[] { p.Flags }) : ConcatArrays(ToBytes((uint)(Group)x), new byte[1]))).ToArray());

            public byte[] Values() => ConcatArrays(Parameters.Select(p => ConcatArrays(ToBytes(p.Id), new[] { (byte)p.Value.Length }, p.Value)).ToArray());

            /// <summary>V1.0 entries, 8 bytes each: the slot header, then (id, handle, permissions, type bits) per parameter.</summary>
            public IEnumerable<byte[]> LegacyEntries()
            {
                yield return ConcatArrays(ToBytes((uint)Type), new byte[4]);
                ushort handle = 0;
                foreach (var p in Parameters)
                    yield return ConcatArrays(ToBytes(p.Id), ToBytes(handle++), new[] { (byte)(p.Writable ? 3 : 1), (byte)((p.IsArray ? 0x80 : 0) | (p.Length & 0x0F)) });
            }
        }

        #endregion

        public void Dispose()
        {
            _cancellation.Cancel();
            _udp.Dispose();
        }
    }
}
