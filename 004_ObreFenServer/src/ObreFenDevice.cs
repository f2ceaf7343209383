/*
 * A protocol V1.1 game device (weapon, vest; FieldDevice derives from it). Reads its slots and
 * parameter values, writes parameters and game presets, starts, stops and pauses games, reads
 * statistics and the games list, and writes files: the device pulls each file in chunks by
 * offset (WriteFile requests from the device), the server answers each with the chunk.
 * Parameter values travel as (id u32, length byte, value) records after the slot number;
 * the write answer gives one (position in the request, status) pair per parameter.
 * RunMaintainingTask runs the maintaining blocks (statistics, parameters, game state) by priority.
 * Views follow the device through DeviceUpdated: its state, slot states, server control, game preset, parameter values and failed writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using ObreFen.Common;
using ObreFen.Common.Extensions;
using ObreFen.Common.Log;
using ObreFen.Server.Common.Strategies;
using ObreFen.Server.Parameters;
using ObreFen.Server.Statistic;
using LogMessageType = ObreFen.Common.Log.LogMessageType;

namespace ObreFen.Server
{
    /// <summary>
    /// Shared state: _readWriteBarrier lets only one parameter read or write talk to the device at
    /// a time. _blocks has its own lock, because statistic reading adds and removes blocks while
    /// the maintaining loop runs. _fileTransfer holds the one file transfer in progress, and device
    /// requests are matched against it.
    /// </summary>
    internal class ObreFenDevice : IPlayableDevice, IPlayerAssignedDevice
    {
        /// <summary>
        /// Pause between two passes of the maintaining loop; Dispose cuts it short through the
        /// cancellation token.
        /// </summary>
        public static readonly TimeSpan UPDATE_PERIOD = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Largest chunk sent for one WriteFile request: a 2500-byte file asked for at offsets 0,
        /// 1024 and 2048 goes out as 1024, 1024 and 452 bytes.
        /// </summary>
        public static readonly int FILE_BUFFER_SIZE = 1024;
        /// <summary>
        /// How long WriteFile waits for the device to pull the whole file, once the device has
        /// accepted CreateFile.
        /// </summary>
        public static readonly int FILE_TRANSFER_TIMEOUT_MS = 60000;
        protected const int PRESET_UPDATING_MAX_ATTEMPTS = 3;
        /// <summary>
        /// Parameter types numbered at or above this value are never sent to the device;
        /// WriteParamsToDevice and SetGamePreset filter them out.
        /// </summary>
        private const uint SERVER_ONLY_PARAMETERS = 0x81000001u;

        /// <summary>
        /// Preset parameters by id, each a value-less clone of the device's parameter that
        /// SetPreset fills. Entries stay between SetGamePreset calls unless forceReset clears them,
        /// so each call writes all of them again.
        /// </summary>
        protected readonly Dictionary<uint, ParameterBase> _gamePreset = new Dictionary<uint, ParameterBase>();
        /// <summary>
        /// The constructor casts here, so a factory of another type throws InvalidCastException.
        /// </summary>
        private readonly V11DataFactory _dataFactory;
        private readonly DeviceRequestsProcessor _requestProcessor;
        private readonly FileLog _serverLog;
        private readonly DeviceLog _deviceLog;
        /// <summary>
        /// One permit: ReadParams and WriteParamsToDevice both wait on it, and since it isn't
        /// reentrant, neither may call the other while holding it.
        /// </summary>
        private readonly SemaphoreSlim _readWriteBarrier = new SemaphoreSlim(1);
        private readonly List<IDeviceMantainingBlock> _blocks = new List<IDeviceMantainingBlock>();
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        /// <summary>
        /// Replaced by InitializeDeviceValues; until then it is empty, so reads and writes find no
        /// slot.
        /// </summary>
        private List<ISlotContract> _slots = new List<ISlotContract>();
        /// <summary>
        /// The statistic block currently in _blocks, or null when no game's statistic is being
        /// read.
        /// </summary>
        private ReadStatsMaintainingBlock _readStatsBlock;
        private FileTransfer _fileTransfer;
        /// <summary>
        /// Start time plus duration of the last started game; CheckGameState compares it with
        /// DateTime.UtcNow.
        /// </summary>
        private DateTime _gameEndTime;
        /// <summary>
        /// Set by the first RunMaintainingTask call, so later calls don't start a second loop.
        /// </summary>
        private bool _maintaining;
        /// <summary>
        /// Static, so file handles are unique across all devices in the process; it is incremented
        /// with Interlocked.
        /// </summary>
        private static uint _fileHandle;
        private DeviceStateEnum _deviceState;

        public ObreFenDevice(ICommunicationDataFactory dataFactory, UdpPipeline udpPipeline, uint deviceID, PhysicalAddress macAddress, DeviceType deviceType, IPEndPoint endPoint, ProtocolVersion version, FileLog serverLog, ulong uniqueId)
        {
            _dataFactory = (V11DataFactory)dataFactory;
            _deviceLog = LogManager.GetDeviceLog(macAddress, uniqueId);
            _requestProcessor = new DeviceRequestsProcessor(udpPipeline, endPoint, _deviceLog);
            _serverLog = serverLog;
            DeviceID = deviceID;
            MacAddress = macAddress;
            DeviceName = macAddress.ToString();
            Type = deviceType;
            EndPoint = endPoint;
            Version = version;
            // Raises DeviceUpdated through the setter, although no handler can be attached yet
            // inside the constructor.
            DeviceState = DeviceStateEnum.Connected;
            // The parameter and game-state blocks run from the start; only StartReadingStatistic
            // adds the statistic block.
            _blocks.Add(new UpdateParametersMaintainingBlock(this));
            _blocks.Add(new CheckGameStateMaintainingBlock(this));
            // A null-player assignment, so Player is set before any caller reads it.
            AssignPlayer(new PlayerAssignment(null));
        }

        public event Action<IDeviceUpdateArguments> DeviceUpdated;
        public event Action<IPlayerAssignment> PlayerDataChanged;

        public uint DeviceID { get; }
        public PhysicalAddress MacAddress { get; }
        public string DeviceName { get; private set; }
        public string Name => DeviceName;
        public DeviceConnectionType ConnectionType => DeviceConnectionType.Udp;
        public DeviceStateEnum DeviceState
        {
            get => _deviceState;
            protected set
            {
                // Only a real change raises DeviceUpdated, so assigning the same state again is
                // silent.
                if (_deviceState == value)
                    return;
                _deviceState = value;
                RaiseDeviceUpdate(new DeviceUpdateArguments(DeviceUpdateType.DeviceState));
            }
        }
        public ProtocolVersion Version { get; }
        public DeviceType Type { get; protected set; }
        public virtual bool IsLegacyDevice => false;
        public bool IsEmulated => false;
        public bool IsInitialized { get; private set; }
        public ILog DeviceLog => _deviceLog;
        public IPEndPoint EndPoint { get; private set; }
        public IEnumerable<ISlotContract> Slots => _slots;
        public ISlotContract Master => GetMaster();
        public bool IsUnderServerControl { get; private set; }
        public IPlayerAssignment Player { get; private set; }
        public bool HasAssignment => Player.PlayerDbId.HasValue || Player.AssignedToMobilePlayer;
        public bool HasAssignmentToMobilePlayer => Player.AssignedToMobilePlayer;

        #region Device values

        /// <summary>
        /// Reads the slot list, then all parameter values. DeviceState goes to Initialize, then to
        /// Ready on success or Failed on a failed step. An exception thrown outside ReadParams is
        /// logged and leaves the state at Initialize.
        /// </summary>
        public bool InitializeDeviceValues()
        {
            try
            {
                DeviceState = DeviceStateEnum.Initialize;
                var answer = Send(_dataFactory.CreateGetParamListRequest(EndPoint, 0));
                // Short-circuits in this order: no answer, an error status, no slots parsed, then
                // a failed ReadParams. _slots is assigned inside the condition so that ReadParams
                // reads the slots just parsed.
                if (answer == null || answer.Status.CriticalError() || !(_slots = Slot.ParseSlots(answer.Data, _deviceLog, Version, Type)).Any() || !ReadParams())
                {
                    DeviceState = DeviceStateEnum.Failed;
                    return false;
                }

                // The name stays the MAC address text unless the master slot has a non-empty
                // device name value.
                var name = Master?[ParametersIdentity.Parameters.DeviceName] as ParameterBase;
                if (name?.IsValueSet == true && name.ToValueString().Length > 0)
                    DeviceName = name.ToValueString();
                IsInitialized = true;
                DeviceState = DeviceStateEnum.Ready;
                return true;
            }
            catch (Exception e)
            {
                _serverLog.Exception(e);
                return false;
            }
        }

        /// <summary>
        /// Reads every slot's values, or only the slot whose number equals handle. Changed values
        /// are copied into the slot's parameters and reported together in one event at the end.
        /// </summary>
        public bool ReadParams(uint? handle = null)
        {
            _readWriteBarrier.Wait();
            try
            {
                var updated = new List<(uint, ParametersIdentity.Parameters)>();
                foreach (var slot in _slots.Where(s => handle == null || s.SlotNumber == handle))
                {
                    // One ReadParams request per slot, carrying the slot number.
                    var answer = Send(_dataFactory.CreateReadParamRequest(EndPoint, 0, new CommunicationDataParameters().Add("Slot", slot.SlotNumber)));
                    // A missing or failed answer ends the read with false; values already copied
                    // from earlier slots stay, and no value update event is raised for them.
                    if (answer == null || answer.Status.CriticalError())
                        return false;

                    // Skips the 4-byte slot number that leads the answer data.
                    answer.Data.SkipBytes(4);
                    // Each record needs at least 5 bytes (4-byte id and 1-byte length) before its
                    // value. For example, id 7 with a 2-byte value takes 7 bytes; fewer than 5
                    // bytes left ends the loop.
                    while (answer.Data.UnreadLength >= 5)
                    {
                        var id = answer.Data.GetUInt32();
                        var value = answer.Data.GetBytes(answer.Data.GetByte());
                        // The value is consumed even for ids the slot doesn't have; a value equal
                        // to the one already set is not reported.
                        if (slot[id] is ParameterBase parameter && !(parameter.IsValueSet && parameter.ToBytes().SequenceEqual(value)))
                        {
                            SetValue(parameter, value);
                            updated.Add((slot.SlotNumber, parameter.ParameterType));
                        }
                    }
                    // The slot's state is recomputed from the new values and reported only when it
                    // changed.
                    var slotState = slot.State;
                    slot.SetSlotState();
                    if (slot.State != slotState)
                        RaiseDeviceUpdate(new DeviceSlotStateUpdateArguments(slot, false));
                }

                // Hook for derived devices, run after all slots are read and before the value
                // update event.
                ReadParamsPostAction();
                if (updated.Any())
                    RaiseDeviceUpdate(new DeviceParametersValueUpdateArguments(updated));
                return true;
            }
            catch (Exception e)
            {
                _serverLog.Exception(e);
                return false;
            }
            finally
            {
                _readWriteBarrier.Release();
            }
        }

        public IResult WriteParams(IParameterContractBase[] parameters) => WriteParamsToDevice(parameters);

        /// <summary>
        /// Writes parameters grouped by slot, one request per slot, and updates local values only
        /// for positions the device answered without error. It stops at the first failing slot or
        /// parameter, leaving earlier slots written, and raises the value update event only when
        /// everything went through. Exceptions reach the caller after the barrier is released.
        /// </summary>
        protected IResult WriteParamsToDevice(IParameterContractBase[] parameters)
        {
            _readWriteBarrier.Wait();
            try
            {
                var updated = new List<(uint, ParametersIdentity.Parameters)>();
                // Each parameter goes to the slot whose description it carries; one built elsewhere, to the first slot that has its id.
                foreach (var slotParameters in parameters.Where(x => x != null && (uint)x.ParameterType < SERVER_ONLY_PARAMETERS)
                             .GroupBy(x => _slots.FirstOrDefault(s => s[x.TypeDescr.Id]?.TypeDescr == x.TypeDescr) ?? _slots.FirstOrDefault(s => s[x.TypeDescr.Id] != null)).Where(x => x.Key != null))
                {
                    // Groups keyed by null (parameters no slot has) were already filtered out, so
                    // such parameters are skipped silently; this list fixes the order whose
                    // positions the answer refers to.
                    var list = slotParameters.ToList();
                    var data = new CommunicationDataParameters();
                    for (var i = 0; i < list.Count; i++)
                    {
                        var bytes = list[i].ToBytes();
                        // Each record is the id, one length byte and the value bytes, in that
                        // order; the names only need to differ, since ToBytes ignores them. A
                        // 2-byte value for id 7 adds 4+1+2 = 7 bytes.
                        data.Add($"Id{i}", list[i].TypeDescr.Id).Add($"Length{i}", (byte)bytes.Length).Add($"Value{i}", bytes);
                    }

                    var answer = Send(_dataFactory.CreateWriteParamsRequest(EndPoint, 0, slotParameters.Key.SlotNumber, data));
                    if (answer == null || answer.Status.CriticalError())
                        return RaiseFailedWrite(DeviceOperationResult.GenerateFail(answer, "Error while writing parameters"));

                    // Maps each parameter's position in the request to the status the device gave
                    // it.
                    var statuses = _dataFactory.PackageToWriteParamsResult(answer);
                    for (var i = 0; i < list.Count; i++)
                    {
                        // A position the answer leaves out counts as a failure, just like an error
                        // status.
                        if (!statuses.TryGetValue((byte)i, out var status) || status.CriticalError())
                            return RaiseFailedWrite(DeviceOperationResult.GenerateFail(answer, $"Parameter {list[i].ParameterType} is not written: {status}"));
                        // The local copy takes the bytes that were sent, without reading them back
                        // from the device.
                        SetValue((ParameterBase)slotParameters.Key[list[i].TypeDescr.Id], list[i].ToBytes());
                        updated.Add((slotParameters.Key.SlotNumber, list[i].ParameterType));
                    }
                }

                // Raised even when nothing was written, for example when every parameter was
                // filtered out.
                RaiseDeviceUpdate(new DeviceParametersValueUpdateArguments(updated));
                return Result.GenerateSuccess();
            }
            finally
            {
                _readWriteBarrier.Release();
            }
        }

        /// <summary>A failed write (of parameters or a game preset) becomes a device message in its views.</summary>
        private IResult RaiseFailedWrite(IResult result)
        {
            RaiseDeviceUpdate(new DeviceUpdateResultArguments(result));
            return result;
        }

        /// <summary>
        /// Builds the preset from the player id, the team colour and the given parameters, takes
        /// server control when it isn't held, then writes the whole stored preset. Views get the
        /// outcome through a preset event in every case.
        /// </summary>
        public virtual IResult SetGamePreset(ushort playerId, TeamValue teamColor, IParameterContractBase[] parameters, bool forceReset)
        {
            if (forceReset)
                _gamePreset.Clear();
            // Player id and team colour go in only if the master slot has those parameters;
            // SetPreset ignores anything else.
            SetPreset(Master?[ParametersIdentity.Parameters.PlayerId], BitConverterEx.ToBytes(playerId));
            SetPreset(Master?[ParametersIdentity.Parameters.TeamColor], BitConverterEx.ToBytes((byte)teamColor));
            // Each extra parameter goes to the first slot that has its id.
            foreach (var prm in parameters.Where(x => x != null && (uint)x.ParameterType < SERVER_ONLY_PARAMETERS))
                SetPreset(_slots.Select(s => s[prm.TypeDescr.Id]).FirstOrDefault(x => x != null), prm.ToBytes());

            // If taking server control fails, the write is skipped and that failure becomes the
            // returned result.
            var result = IsUnderServerControl ? Result.GenerateSuccess() : SetServerControl(true);
            result = result.Ok ? WriteParamsToDevice(_gamePreset.Values.ToArray()) : result;
            RaiseDeviceUpdate(new DeviceSetGamePresetUpdateArguments(result));
            return result;
        }

        /// <summary>
        /// Adds a value-less clone of the device parameter on first use, then sets the preset
        /// value; the device's own parameter is left as it was.
        /// </summary>
        private void SetPreset(IParameterContractBase deviceParameter, byte[] value)
        {
            if (!(deviceParameter is ParameterBase parameter))
                return;
            if (!_gamePreset.ContainsKey(parameter.TypeDescr.Id))
                _gamePreset.Add(parameter.TypeDescr.Id, parameter.CloneWithoutValue());
            SetValue(_gamePreset[parameter.TypeDescr.Id], value);
        }

        /// <summary>
        /// The local name changes only after the device confirms the write; a device without a name
        /// parameter fails without sending a request.
        /// </summary>
        public IResult SetDeviceName(string deviceName)
        {
            if (!(Master?[ParametersIdentity.Parameters.DeviceName] is ParameterBase parameter))
                return Result.GenerateFail("The device has no name parameter");
            var result = WriteParamsToDevice(new[] { parameter.CloneWithValue(deviceName.ToBytes1251()) });
            if (result.Ok)
                DeviceName = deviceName;
            return result;
        }

        /// <summary>Writes the teams of the game to a device that has the team mask parameter.</summary>
        public IResult SetTeamMask(TeamMask teamMask) => Master?[ParametersIdentity.Parameters.TeamMask] is ParameterBase parameter
            ? WriteParamsToDevice(new[] { parameter.CloneWithValue(BitConverter.GetBytes((uint)teamMask).Take(parameter.TypeDescr.ByteLength).ToArray()) })
            : Result.GenerateSuccess();

        /// <summary>
        /// The slot typed Master, else the first slot, else null before any slot is read; callers
        /// use ?. on it.
        /// </summary>
        protected virtual ISlotContract GetMaster() => _slots.FirstOrDefault(s => s.SlotType == SlotType.Master) ?? _slots.FirstOrDefault();

        protected virtual void ReadParamsPostAction()
        {
        }

        /// <summary>
        /// 0 when the master slot or its player id is missing or unset.
        /// </summary>
        public virtual ushort GetCurrentPlayerId() => (ushort)ValueOf(Master?[ParametersIdentity.Parameters.PlayerId]);

        public virtual TeamValue GetCurrentTeam() => Master?[ParametersIdentity.Parameters.TeamColor] == null ? TeamValue.None : (TeamValue)ValueOf(Master[ParametersIdentity.Parameters.TeamColor]);

        /// <summary>
        /// Only the team is filled in; the other counters are passed as 0.
        /// </summary>
        public virtual IDeviceCurrentStateData GetCurrentState() => new DeviceCurrentStateData(MacAddress, GetCurrentTeam(), 0, 0, 0, 0, 0, 0);

        /// <summary>
        /// Sums the maximum bullet counts of all weapon slots; a slot without that parameter adds
        /// 0.
        /// </summary>
        public virtual int GetWeaponsBulletsCount() => (int)_slots.Where(s => s.SlotType == SlotType.Weapon).Sum(s => ValueOf(s[ParametersIdentity.Parameters.MaximumBulletsCount]));

        public bool GetVampireMode() => ValueOf(Master?[ParametersIdentity.Parameters.VampireMode]) != 0;

        public string GetFirmwareInfo() => Master?.FirmwareVersion;

        /// <summary>
        /// Reads the first 8 bytes of a value as an Int64 in BitConverter's machine byte order,
        /// padding shorter values with zeros. On little-endian machines the bytes {0x2C, 0x01} give
        /// 300. A missing or unset parameter gives 0.
        /// </summary>
        private static long ValueOf(IParameterContractBase parameter)
        {
            if (!(parameter is ParameterBase value) || !value.IsValueSet)
                return 0;
            var bytes = value.ToBytes();
            Array.Resize(ref bytes, 8);
            return BitConverter.ToInt64(bytes, 0);
        }

        /// <summary>
        /// Passes the element count for array types and the byte count otherwise: 6 bytes of a
        /// 2-byte array type give 3. Math.Max keeps a zero ByteLength from dividing by zero.
        /// </summary>
        private static void SetValue(ParameterBase parameter, byte[] value)
        {
            parameter.SetValue(value, parameter.TypeDescr.IsArray ? value.Length / Math.Max(1, parameter.TypeDescr.ByteLength) : value.Length);
        }

        #endregion

        #region Game

        /// <summary>
        /// The flag and its event change only when the device accepted the request.
        /// </summary>
        public IResult SetServerControl(bool value)
        {
            var result = Execute(_dataFactory.CreateSetSetverControlRequest(EndPoint, 0, value), "Error while setting server control");
            if (result.Ok)
            {
                IsUnderServerControl = value;
                RaiseDeviceUpdate(new DeviceUpdateArguments(DeviceUpdateType.ServerControl));
            }
            return result;
        }

        /// <summary>
        /// startTime is expected in UTC, because CheckGameState compares the end time with
        /// DateTime.UtcNow.
        /// </summary>
        public IResult StartGame(Guid gameId, DateTime startTime, TimeSpan gameDuration)
        {
            var result = Execute(_dataFactory.CreateStartGameRequest(EndPoint, 0, gameId, startTime, gameDuration), "Error while starting the game");
            if (result.Ok)
            {
                _gameEndTime = startTime + gameDuration;
                DeviceState = DeviceStateEnum.Started;
            }
            return result;
        }

        public IResult StopGame()
        {
            var result = Execute(_dataFactory.CreateStopGameRequest(EndPoint, 0), "Error while stopping the game");
            if (result.Ok)
                DeviceState = DeviceStateEnum.Ready;
            return result;
        }

        /// <summary>
        /// Pausing sets Paused; resuming sets Started even if the end time has passed, until
        /// CheckGameState next runs.
        /// </summary>
        public IResult SetPause(bool value)
        {
            var result = Execute(_dataFactory.CreatePauseRequest(EndPoint, 0, value), "Error while pausing the game");
            if (result.Ok)
                DeviceState = value ? DeviceStateEnum.Paused : DeviceStateEnum.Started;
            return result;
        }

        /// <summary>
        /// Moves a started game to Ready once its end time has passed; a paused game is left alone.
        /// </summary>
        public void CheckGameState()
        {
            if (DeviceState == DeviceStateEnum.Started && DateTime.UtcNow > _gameEndTime)
                DeviceState = DeviceStateEnum.Ready;
        }

        /// <summary>
        /// A game-end event from the device ends a running or paused game locally.
        /// </summary>
        public void SubmitGotEndGameEvent()
        {
            if (DeviceState == DeviceStateEnum.Started || DeviceState == DeviceStateEnum.Paused)
                DeviceState = DeviceStateEnum.Ready;
        }

        public IResult CleanStatistic() => Execute(_dataFactory.CreateClearStatRequest(EndPoint, 0), "Error while clearing statistic");

        /// <summary>
        /// The result is dropped, so a failed restart is not reported to the caller.
        /// </summary>
        public void Reset(uint slotNumber) => Execute(_dataFactory.CreateRestartRequest(EndPoint, 0, new CommunicationDataParameters().Add("Slot", slotNumber)), "Error while restarting");

        /// <summary>
        /// Sends the received time back without checking the answer; a missing answer still marks
        /// the device Lost through Send.
        /// </summary>
        internal void Sync(long receivedFileTimeUtc) => Send(_dataFactory.CreateSyncRequest(EndPoint, 0, new CommunicationDataParameters().Add("RecvTime", receivedFileTimeUtc)));

        internal void UpdateEndPoint(IPEndPoint endPoint) => EndPoint = endPoint;

        #endregion

        #region Statistic

        /// <summary>
        /// startRecNumber is the number of records to skip (null means 0). Each event needs at
        /// least 8 bytes, and a MoreData status lets the caller ask for the next page.
        /// </summary>
        public GetStatResult ReadGameStatistic(Guid gameId, DateTime gameStartTime, uint? startRecNumber)
        {
            var answer = Send(_dataFactory.CreateGetStatRequest(EndPoint, 0, gameId, startRecNumber ?? 0));
            if (answer == null || answer.Status.CriticalError())
                return new GetStatResult($"Unable to read the statistic: {answer?.Status}");

            var events = new List<IDeviceEvent>();
            while (answer.Data.UnreadLength >= 8)
                events.Add(DeviceEvent.CreateEvent(Type, gameStartTime, DeviceName, answer.Data));
            return new GetStatResult(events, answer.Status == DatagramStatus.MoreData);
        }

        private GamesListResult ReadGamesList()
        {
            var answer = Send(_dataFactory.CreateGetGamesListRequest(EndPoint, 0));
            if (answer == null || answer.Status.CriticalError())
                return new GamesListResult($"Unable to read the games list: {answer?.Status}");

            var games = new List<GameStatistic>();
            // Each game record takes at least 28 bytes; a shorter tail is ignored.
            while (answer.Data.UnreadLength >= 28)
                games.Add(GameStatistic.CreateStatistic(answer.Data));
            return new GamesListResult(games, false);
        }

        /// <summary>Reads every game the device keeps; a cancelled token stops the read before its next request.</summary>
        public LocalGameStatisticResult GetLocalGamesStats(CancellationToken cancellationToken = default)
        {
            // Reads the games list, then pages through each game's events, asking from the count
            // read so far: 20 events with MoreData lead to a request from record 20.
            var result = new LocalGameStatisticResult(MacAddress, DeviceName);
            var games = ReadGamesList();
            result.Ok = games.Ok;
            result.Message = games.Message ?? string.Empty;
            // A failed list yields no games, and the result carries its message.
            foreach (var game in games.Ok ? games.Games : new List<GameStatistic>())
            {
                var events = new List<IDeviceEvent>();
                GetStatResult stat;
                do
                {
                    // Cancelling returns a fresh failed result and discards the games already
                    // read.
                    if (cancellationToken.IsCancellationRequested)
                        return new LocalGameStatisticResult(MacAddress, DeviceName) { Ok = false, Message = "The statistic reading was stopped" };
                    // Paging stops on a failure, when there is no more data, or on an empty page;
                    // events read before a failure are kept for that game.
                    stat = ReadGameStatistic(game.GameId, game.StartTime, (uint)events.Count);
                    events.AddRange(stat.Events ?? new List<IDeviceEvent>());
                } while (stat.Ok && stat.CanContinue && stat.Events.Any());

                result.GamesStatistic.Add(new LocalGameStatistic(game.GameId, game.Duration, MacAddress, events));
            }
            return result;
        }

        /// <summary>
        /// Replaces any earlier statistic block, so only one game's statistic is read at a time;
        /// removing null when no block exists does nothing.
        /// </summary>
        public void StartReadingStatistic(Guid gameId, DateTime gameStartTime)
        {
            lock (_blocks)
            {
                _blocks.Remove(_readStatsBlock);
                _readStatsBlock = new ReadStatsMaintainingBlock(this, gameId, gameStartTime);
                _blocks.Add(_readStatsBlock);
            }
        }

        /// <summary>
        /// Null when no statistic is being read.
        /// </summary>
        public IList<IDeviceEvent> GetGameStatistic() => _readStatsBlock?.GetEvents();

        public void StopReadingStatistic(Guid gameId)
        {
            lock (_blocks)
            {
                _blocks.Remove(_readStatsBlock);
                _readStatsBlock = null;
            }
        }

        #endregion

        #region Files

        /// <summary>
        /// Sends CreateFile with a new handle, then waits until SubmitRequestFromDevice sees the
        /// device finish or the timeout passes.
        /// </summary>
        public IResult WriteFile(byte[] data, uint slotNumber, uint fileId, FileDataType fileDataType, IProgressNotifyModel progress)
        {
            var transfer = new FileTransfer(Interlocked.Increment(ref _fileHandle), slotNumber, data, progress);
            // Set before CreateFile goes out, so requests the device sends at once already find
            // the transfer; a later WriteFile replaces it.
            _fileTransfer = transfer;
            progress?.ShowProgressBar(false);
            try
            {
                var result = Execute(_dataFactory.CreateCreateFileRequest(EndPoint, 0, slotNumber, fileId, (uint)fileDataType, (uint)data.Length,
                    new CommunicationDataParameters().Add("Handle", transfer.Handle)), "Error while creating the file");
                if (!result.Ok)
                    return result;
                return transfer.Done.Wait(FILE_TRANSFER_TIMEOUT_MS) ? Result.GenerateSuccess() : Result.GenerateFail("The device did not take the whole file");
            }
            finally
            {
                // On every exit, including failure and timeout, the transfer is cleared and the
                // progress is set to 100.
                _fileTransfer = null;
                progress?.SetProgressBarValue(100);
            }
        }

        public IResult DeleteFile(uint slotNumber, uint fileId) => Execute(_dataFactory.CreateDeleteFileRequest(EndPoint, 0, slotNumber, fileId), "Error while deleting the file");

        public IResult ExecuteFile(uint slotNumber, uint fileId) => Execute(_dataFactory.CreateExecuteFileRequest(EndPoint, 0, slotNumber, fileId), "Error while executing the file");

        /// <summary>
        /// A failed list gives an empty dictionary. Each file's info is read by its own request,
        /// and a failed read is stored as a failed entry.
        /// </summary>
        public Dictionary<uint, DeviceFileInfoResult> GetSlotFiles(uint slotNumber, IProgressNotifyModel progressModel)
        {
            var files = new Dictionary<uint, DeviceFileInfoResult>();
            if (ReadFileList(slotNumber) is DeviceFileListResult list && list.Ok)
            {
                foreach (var fileId in list.FileIDs)
                    files[fileId] = ReadFileInfo(slotNumber, fileId);
            }
            return files;
        }

        private IResult ReadFileList(uint slotNumber)
        {
            var answer = Send(_dataFactory.CreateGetFileListRequest(EndPoint, 0, slotNumber));
            if (answer == null || answer.Status.CriticalError())
                return DeviceFileListResult.GenerateFail(answer, "Unable to read the file list");
            var ids = new List<uint>();
            // The answer is a run of 4-byte file ids.
            while (answer.Data.UnreadLength >= 4)
                ids.Add(answer.Data.GetUInt32());
            return DeviceFileListResult.GenerateSuccess(ids.ToArray());
        }

        private DeviceFileInfoResult ReadFileInfo(uint slotNumber, uint fileId)
        {
            var answer = Send(_dataFactory.CreateReadFileInfoRequest(EndPoint, 0, slotNumber, fileId));
            // Needs 8 bytes: two 32-bit values, passed in order to the success result.
            if (answer == null || answer.Status.CriticalError() || answer.Data.UnreadLength < 8)
                return (DeviceFileInfoResult)DeviceFileInfoResult.GenerateFail(answer, "Unable to read the file info");
            return DeviceFileInfoResult.GenerateSuccess(slotNumber, fileId, answer.Data.GetUInt32(), answer.Data.GetUInt32());
        }

        /// <summary>
        /// Serves a device's WriteFile request for the current transfer and returns true when the
        /// datagram was one; any other datagram returns false and is left for other handlers.
        /// </summary>
        public bool SubmitRequestFromDevice(IDatagram datagram)
        {
            var transfer = _fileTransfer;
            // Matches only WriteFile requests that carry at least a handle and an offset (8
            // bytes), with the handle of the current transfer.
            if (transfer == null || !datagram.IsWriteFilePackage || datagram.Data.UnreadLength < 8 || datagram.Data.GetUInt32() != transfer.Handle)
                return false;

            var offset = datagram.Data.GetUInt32();
            // A finish status, or an offset at or past the end, releases WriteFile's wait.
            if (datagram.Status == DatagramStatus.DatFinished || offset >= transfer.Data.Length)
            {
                transfer.Done.Set();
                return true;
            }

            // Percent of the file requested so far: offset 2048 of 4096 gives 50. The long product
            // keeps large offsets from overflowing int.
            transfer.Progress?.SetProgressBarValue((int)(100L * offset / transfer.Data.Length));
            // The last chunk is shorter when fewer than FILE_BUFFER_SIZE bytes remain.
            var chunk = transfer.Data.Skip((int)offset).Take(FILE_BUFFER_SIZE).ToArray();
            // Sent without waiting, so the device's next chunk request can be handled while this
            // one is on its way.
            _requestProcessor.SendAsync(_dataFactory.CreateWriteFileRequest(EndPoint, 0, transfer.Handle, transfer.Slot, chunk,
                new CommunicationDataParameters().Add("FileOffset", offset)));
            return true;
        }

        /// <summary>
        /// Per-transfer data shared by WriteFile, which waits on Done, and SubmitRequestFromDevice,
        /// which serves chunks and sets Done.
        /// </summary>
        private class FileTransfer
        {
            public FileTransfer(uint handle, uint slot, byte[] data, IProgressNotifyModel progress)
            {
                Handle = handle;
                Slot = slot;
                Data = data;
                Progress = progress;
            }

            public uint Handle { get; }
            public uint Slot { get; }
            public byte[] Data { get; }
            public IProgressNotifyModel Progress { get; }
            public ManualResetEventSlim Done { get; } = new ManualResetEventSlim(false);
        }

        #endregion

        #region Communication and maintaining

        /// <summary>
        /// Parses with this device's factory and current end point; the version argument plays no
        /// part.
        /// </summary>
        public IDatagram ReadResponse(ProtocolVersion version, byte[] buffer) => _dataFactory.ReadResponsePackage(EndPoint, buffer);

        /// <summary>
        /// Synchronous round trip. A null answer marks the device Lost, and callers check for null
        /// themselves.
        /// </summary>
        private IDatagram Send(IDatagram request)
        {
            var answer = _requestProcessor.SendSync(request);
            if (answer.Data == null)
                DeviceState = DeviceStateEnum.Lost;
            return answer.Data;
        }

        private IResult Execute(IDatagram request, string error)
        {
            var answer = Send(request);
            // No answer or an error status becomes a failed result carrying the device status, or
            // CommunicationError when there was no answer.
            return answer == null || answer.Status.CriticalError() ? DeviceOperationResult.GenerateFail(answer, error) : Result.GenerateSuccess();
        }

        /// <summary>
        /// Starts one long-running loop per device. Each pass runs the maintaining blocks in
        /// comparer order, then waits UPDATE_PERIOD; the loop ends after Dispose cancels.
        /// </summary>
        public void RunMaintainingTask()
        {
            if (_maintaining)
                return;
            _maintaining = true;
            Task.Factory.StartNew(() =>
            {
                while (!_cancellation.IsCancellationRequested)
                {
                    IDeviceMantainingBlock[] blocks;
                    lock (_blocks)
                    {
                        _blocks.Sort(new MaintainingBlockComparer());
                        // A snapshot, so StartReadingStatistic and StopReadingStatistic can change
                        // the list while blocks run.
                        blocks = _blocks.ToArray();
                    }

                    // Cancellation stops the pass before the next block.
                    foreach (var block in blocks.TakeWhile(x => !_cancellation.IsCancellationRequested))
                    {
                        try
                        {
                            block.Process();
                        }
                        catch (Exception e)
                        {
                            // A failing block is logged, and the other blocks still run.
                            _serverLog.Exception(e);
                        }
                    }

                    _cancellation.Token.WaitHandle.WaitOne(UPDATE_PERIOD);
                }
            }, TaskCreationOptions.LongRunning);
        }

        protected void RaiseDeviceUpdate(IDeviceUpdateArguments arguments) => DeviceUpdated?.Invoke(arguments);

        /// <summary>
        /// A phone binding is kept unless forced, and the method then returns false.
        /// </summary>
        public bool ResetPlayerAssignment(bool forced) => (forced || !HasAssignmentToMobilePlayer) && AssignPlayer(new PlayerAssignment(null));

        /// <summary>Every device has a player: a database player, a bound phone's or (by default) none, shown by the device name.</summary>
        public bool AssignPlayer(IPlayerAssignment player)
        {
            // The old assignment's handler is removed first, so its later changes don't reach this
            // device's listeners.
            if (Player != null)
                Player.PlayerDataChanged -= OnPlayerDataChanged;
            Player = player;
            Player.PlayerDataChanged += OnPlayerDataChanged;
            // Listeners learn of the new assignment at once.
            OnPlayerDataChanged();
            return true;
        }

        private void OnPlayerDataChanged() => PlayerDataChanged?.Invoke(Player);

        public void Log(string message, LogMessageType type)
        {
            // The device log gets the message as debug whatever its type; only the terminal
            // receives the type.
            _deviceLog.Debug(message);
            TerminalLog.Instance.PushTerminalMessage(MacAddress, type, $"{DeviceName}({MacAddress})", message, Colors.Green);
        }

        public override string ToString() => $"{ConnectionType} {Version} mac-address: {MacAddress}, name: {DeviceName}, end-point: {EndPoint}";

        public void Dispose()
        {
            // Ends the maintaining loop and wakes it from its wait.
            _cancellation.Cancel();
            _requestProcessor.Dispose();
        }

        #endregion
    }
}
