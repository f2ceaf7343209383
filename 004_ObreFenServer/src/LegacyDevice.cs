/*
 * Drives a device that speaks protocol V1.0 over UDP. It fetches the slot and parameter list in
 * pages, reads parameter values by handle, uploads files in blocks and can poll parameters in the
 * background. InitializeDeviceValues is the entry point: on first use it fills Slots via
 * GetParamList and then reads every parameter through ReadParams, while later calls only refresh
 * the values. Non-critical replies to list, read and create-file requests set DeviceState to
 * Ready, and a missing reply sets it to Failed, which also ends the maintaining loop. Game,
 * statistic and write operations return a not-supported failure or empty data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using ObreFen.Common;
using ObreFen.Common.Extensions;
using ObreFen.Server.Common.Strategies;
using ObreFen.Server.Parameters;
using ObreFen.Server.Statistic;

namespace ObreFen.Server
{
    internal class LegacyDevice : IPlayableDevice, IPlayerAssignedDevice
    {
        /// <summary>
        /// Pause between parameter refreshes in RunMaintainingTask; the loop sleeps this long
        /// before each read.
        /// </summary>
        public static readonly TimeSpan UPDATE_PERIOD = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Bytes per write-file block; WriteFile places block n at offset (n - 1) * 1000.
        /// </summary>
        public static readonly UInt16 FILE_BUFFER_SIZE = 1000;

        /// <summary>
        /// Static, so packet ids come from one sequence shared by every LegacyDevice instance, and
        /// each request takes the next id.
        /// </summary>
        private static byte _currentPackId = 0x01;
        private readonly UdpPipeline _udpPipeline;

        #region private fields

        private readonly FileLog _serverLog;
        private readonly DeviceLog _deviceLog;
        private readonly V10DataFactory _dataFactory;
        /// <summary>
        /// Holds one permit, so only one ReadParams call at a time runs its read exchange, for
        /// example the maintaining loop and a caller's refresh.
        /// </summary>
        private readonly SemaphoreSlim _readWriteBarrier;
        private DeviceStateEnum _deviceState;

        #endregion

        /// <summary>
        /// Builds an emulated device with random id, name, endpoint and MAC address for GetRandom.
        /// It sets no pipeline, data factory, logs or semaphore.
        /// </summary>
        private LegacyDevice()
        {
            DeviceID = (uint)RandomProvider.GetInt(1, Int32.MaxValue);
            DeviceName = $"Legacy Device #{RandomProvider.GetInt(1, 100)}";
            EndPoint = new IPEndPoint(RandomProvider.GetInt(1, Int32.MaxValue), RandomProvider.GetInt(1, 65535));
            MacAddress = RandomMACAddressGenerator.GenerateMACAddress();
            Version = ProtocolVersion.V10;
            IsEmulated = true;
            DeviceState = DeviceStateEnum.Ready;
        }

        public LegacyDevice(ICommunicationDataFactory dataFactory, UdpPipeline udpPipeline, uint deviceID, PhysicalAddress macAddress, string name,
            ProtocolVersion version, IPEndPoint endPoint, FileLog serverLog, ulong uniqueId)
        {
            _deviceLog = LogManager.GetDeviceLog(macAddress, uniqueId);
            _udpPipeline = udpPipeline;
            // The cast throws InvalidCastException unless the factory is a V10DataFactory.
            _dataFactory = (V10DataFactory)dataFactory;
            DeviceID = deviceID;
            MacAddress = macAddress;
            DeviceName = name;
            EndPoint = endPoint;
            _serverLog = serverLog;
            Version = version;
            DeviceState = DeviceStateEnum.Ready;
            _readWriteBarrier = new SemaphoreSlim(1);
        }

        public void Dispose()
        {
            // Only sets the flag the maintaining loop checks; the loop exits at its next check,
            // which may come after one more sleep and read.
            _disposed = true;
        }

        public event Action<IDeviceUpdateArguments> DeviceUpdated;
        public event Action<IPlayerAssignment> PlayerDataChanged;
        public DeviceConnectionType ConnectionType { get; } = DeviceConnectionType.Udp;
        public ProtocolVersion Version { get; }
        public PhysicalAddress MacAddress { get; set; }
        public uint DeviceID { get; set; }
        public string DeviceName { get; set; }
        public string Name => DeviceName;
        public IPEndPoint EndPoint { get; set; }
        public bool IsEmulated { get; }
        public bool IsInitialized { get; private set; }
        public bool IsLegacyDevice { get; } = true;

        public ILog DeviceLog => _deviceLog;

        public DeviceStateEnum DeviceState
        {
            get => _deviceState;

            private set
            {
                if (_deviceState == value)
                    return;

                _deviceState = value;
            }
        }

        public ISlotContract Master { get; private set; }

        public IEnumerable<ISlotContract> Slots
        {
            get => _slots;
            // The setter copies the sequence into a new list held in _slots.
            set => _slots = value.ToList();
        }

        public DeviceType Type => DeviceType.Complex;

        public List<ISlotContract> _slots;
        public bool IsUnderServerControl => false;

        private byte GetNextPackId()
        {
            if (_currentPackId > 255)
                _currentPackId = 0;

            // Ids start at 1, and the byte cast wraps 255 + 1 to 0, so the id handed out after 255
            // is 0.
            var result = _currentPackId;
            _currentPackId = (byte)(_currentPackId + 1);

            return result;
        }


        public bool InitializeDeviceValues()
        {
            try
            {
                DeviceState = DeviceStateEnum.Initialize;

                // When slots are already loaded, only the parameter values are re-read, and the
                // method returns whether that read succeeded.
                if (Slots != null)
                {
                    // Refresh slots parameters
                    if (ReadParams(Slots.SelectMany(s => s.Parameters.Select(x => (ParameterBase)x)).ToList()))
                    {
                        DeviceState = DeviceStateEnum.Ready;
                        return true;
                    }

                    return false;
                }


                // First call: fetch the slot list. True is returned even if the following read
                // fails; only IsInitialized records whether the values were read.
                _slots = GetParamList();
                if (Slots == null)
                    return false;

                // Master is the first slot of type Master, or null if there is none.
                Master = Slots.FirstOrDefault(s => s.SlotType == SlotType.Master);

                if (ReadParams(Slots.SelectMany(s => s.Parameters.Select(x => (ParameterBase)x)).ToList()))
                    IsInitialized = true;

                return true;
            }
            catch (Exception e)
            {
                // Any exception, for example the InvalidOperationException from GetParamList, is
                // logged and reported as false.
                _serverLog.Exception(e);
                return false;
            }
        }


        public List<ISlotContract> GetParamList()
        {
            IDatagram datagram = null;
            var data = new byte[0];
            UInt16 offset = 0;

            do
            {
                var request = _dataFactory.CreateGetParamListRequest(EndPoint, GetNextPackId(),
                    new CommunicationDataParameters().Add("Index", offset));

                var result = _udpPipeline.SendSync(request, _deviceLog);
                // A missing or critical-status reply ends the paging loop; only a missing reply
                // marks the device Failed.
                if (result.Data == null || result.Data.Status.CriticalError())
                {
                    if (result.Data != null)
                        break;

                    DeviceState = DeviceStateEnum.Failed;
                    break;
                }

                DeviceState = DeviceStateEnum.Ready;
                datagram = result.Data;
                // Page payloads are appended in order, so the parsed buffer is all pages joined
                // together.
                data = data.Concat(datagram.Data.GetData()).ToArray();

                // Index counts 8-byte units, not bytes: a page carrying 64 bytes advances it by 8
                // for the next request.
                offset += (UInt16)(datagram.Data.Length / 8);
            } while (datagram.Status != DatagramStatus.DatFinished);

            // Reached after a break or the final page. If an earlier page arrived but a later
            // request failed before DatFinished, this throws. If the first request failed,
            // datagram is still null and an empty buffer is parsed.
            if (datagram != null && datagram.Status != DatagramStatus.DatFinished)
                throw new InvalidOperationException($"Invalid answer with status {datagram.Status}");

            return Slot.ParseSlots(new ByteBuffer(data), _deviceLog, Version, Type);
        }


        //UDP specific
        public bool ReadParams(IEnumerable<ParameterBase> parameterItems)
        {
            _readWriteBarrier.Wait();
            try
            {
                // Parameters are keyed by their legacy handle. Duplicate handles, or a type
                // description that isn't a LegacyParameterTypeDescription, raise an exception
                // here, which is logged and returns false.
                var pmData = parameterItems.ToDictionary(k => (k.TypeDescr as LegacyParameterTypeDescription).Handle);
                // Records each handle the device answered with a status other than DatFinished.
                var pmNotFoundData = new Dictionary<UInt16, DatagramStatus>();

                // Each round requests every handle still pending, so handles missing from one
                // reply are asked for again in the next round.
                do
                {
                    var prms = new CommunicationDataParameters();

                    // ToArray forces the lazy Select to run; its results are discarded, and only
                    // the Add side effects matter.
                    pmData.Select(p => prms.Add($"Handle{p.Key}", p.Key)).ToArray();

                    var datagram = _dataFactory.CreateReadParamRequest(EndPoint, GetNextPackId(), prms);
                    var result = _udpPipeline.SendSync(datagram, _deviceLog);
                    if (result.Data == null || result.Data.Status.CriticalError())
                    {
                        // A critical status aborts the read without touching DeviceState; only a
                        // missing reply sets Failed.
                        if (result.Data != null) return false;

                        DeviceState = DeviceStateEnum.Failed;
                        return false;
                    }

                    DeviceState = DeviceStateEnum.Ready;
                    var pData = result.Data.Data;

                    // Each record is a 2-byte handle, a status byte, a length byte and that many
                    // value bytes, so a record with 3 value bytes takes 7 bytes. Fewer than 4
                    // remaining bytes end the reply.
                    while (pData.UnreadLength >= 4)
                    {
                        var handle = pData.GetUInt16();
                        var pStatus = (DatagramStatus)pData.GetByte();
                        var bytes = pData.GetByte();
                        var data = pData.GetBytes(bytes);
                        // Records for handles not pending are skipped once their bytes are
                        // consumed.
                        if (pmData.ContainsKey(handle))
                        {
                            var pm = pmData[handle];
                            // Answered handles are removed whatever their status, so a not-found
                            // parameter is not requested again.
                            pmData.Remove(handle);
                            // Only a DatFinished record carries a value; any other status leaves
                            // the parameter's value as it was.
                            if (pStatus == DatagramStatus.DatFinished)
                                pm.SetValue(data, bytes);
                            else
                                pmNotFoundData[handle] = pStatus;
                        }
                    }
                } while (pmData.Count > 0);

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


        //UDP specific
        public IResult WriteFile(byte[] data, uint slotNumber, uint fileId, FileDataType fileDataType, IProgressNotifyModel progress)
        {
            var source = new ByteBuffer(data);

            // The create request announces the slot, file id, data type and total length before
            // any block is sent.
            var datagram = _dataFactory.CreateCreateFileRequest(EndPoint, GetNextPackId(), slotNumber, fileId, (uint)fileDataType, (uint)data.Length);
            var result = _udpPipeline.SendSync(datagram, _deviceLog);

            if (result.Data == null || result.Data.Status.CriticalError())
            {
                // Only a missing reply marks the device Failed; a critical status just fails the
                // write.
                if (result.Data == null)
                    DeviceState = DeviceStateEnum.Failed;

                return Result.GenerateFail("Error while crating file");
            }

            DeviceState = DeviceStateEnum.Ready;

            // Block numbers start at 1 and also give the offset: block n covers bytes from (n - 1)
            // * 1000 up to n * 1000.
            var fileBlocks = 1;
            // Example: 2500 bytes go out as blocks 1, 2 and 3; once block 3 is acknowledged,
            // fileBlocks is 4 and 3000 >= 2500 ends the loop. Empty data still sends block 1,
            // because the test runs after the body.
            do
            {
                var buffer = source.GetBytes((fileBlocks - 1) * FILE_BUFFER_SIZE, (int)FILE_BUFFER_SIZE);

                datagram = _dataFactory.CreateWriteFileRequest(EndPoint, GetNextPackId(), (uint)fileBlocks, slotNumber, buffer);
                result = _udpPipeline.SendSync(datagram, _deviceLog);

                switch (result.Data?.Status)
                {
                    case DatagramStatus.DatStatusVersionError:
                    case DatagramStatus.PMNOT_FOUND_OLD:
                        // continue jumps to the loop test with fileBlocks unchanged, so the same
                        // block is sent again.
                        continue;

                    case DatagramStatus.DatFinished:
                        fileBlocks++;
                        break;

                    default:
                        // A missing reply gives a null status and also lands here, so the message
                        // then shows no status.
                        throw new InvalidOperationException($"Invalid answer with status {result.Data?.Status}");
                }
            } while ((fileBlocks - 1) * FILE_BUFFER_SIZE < data.Length);

            return Result.GenerateSuccess();
        }

        public override string ToString()
        {
            return $"{ConnectionType} {Version} mac-address: {MacAddress}, name: {DeviceName}, end-point: {EndPoint}";
        }

        public string GetFirmwareInfo()
        {
            // Null until InitializeDeviceValues finds a Master slot.
            return Master?.FirmwareVersion;
        }

        public IDatagram ReadResponse(ProtocolVersion version, byte[] buffer)
        {
            // The version argument is not used; parsing goes to the V1.0 data factory with this
            // device's endpoint.
            return _dataFactory.ReadResponsePackage(EndPoint, buffer);
        }

        public bool SubmitRequestFromDevice(IDatagram datagram)
        {
            return true;
        }

        public static LegacyDevice GetRandom()
        {
            return new LegacyDevice();
        }

        public bool GetVampireMode()
        {
            return false;
        }

        public IDeviceCurrentStateData GetCurrentState()
        {
            return DeviceCurrentStateData.Empty();
        }

        #region The player assignment, and members V1.0 devices do not support (no statistics, game control or parameter writes)

        private const string NOT_SUPPORTED = "Not supported by protocol V1.0 devices";

        /// <summary>
        /// Starts as an empty assignment, not null, so AssignPlayer can always unsubscribe from the
        /// previous one.
        /// </summary>
        public IPlayerAssignment Player { get; private set; } = new PlayerAssignment(null);
        public bool HasAssignment => Player.PlayerDbId.HasValue || Player.AssignedToMobilePlayer;
        public bool HasAssignmentToMobilePlayer => Player.AssignedToMobilePlayer;

        /// <summary>
        /// Unless forced, a mobile-player assignment is kept and false is returned; otherwise the
        /// empty assignment is set and true is returned.
        /// </summary>
        public bool ResetPlayerAssignment(bool forced) => (forced || !HasAssignmentToMobilePlayer) && AssignPlayer(new PlayerAssignment(null));

        public bool AssignPlayer(IPlayerAssignment player)
        {
            // The handler moves from the old assignment to the new one, and PlayerDataChanged is
            // raised at once so listeners see the new player.
            Player.PlayerDataChanged -= OnPlayerDataChanged;
            Player = player;
            Player.PlayerDataChanged += OnPlayerDataChanged;
            OnPlayerDataChanged();
            return true;
        }

        private void OnPlayerDataChanged() => PlayerDataChanged?.Invoke(Player);
        private bool _maintaining;
        private bool _disposed;

        /// <summary>
        /// Every message goes to the device log at debug level, prefixed with its type.
        /// </summary>
        public void Log(string message, ObreFen.Common.Log.LogMessageType type) => _deviceLog.Debug($"{type}: {message}");
        /// <summary>
        /// handle is matched against SlotNumber, and null reads every slot's parameters; false is
        /// returned while no slots are loaded.
        /// </summary>
        public bool ReadParams(uint? handle = null) => Slots != null && ReadParams(Slots.Where(s => handle == null || s.SlotNumber == handle).SelectMany(s => s.Parameters.Cast<ParameterBase>()).ToList());
        public ushort GetCurrentPlayerId() => 0;
        public TeamValue GetCurrentTeam() => TeamValue.None;
        public int GetWeaponsBulletsCount() => 0;
        public void StartReadingStatistic(Guid gameId, DateTime gameStartTime) { }
        public IList<IDeviceEvent> GetGameStatistic() => null;
        public void StopReadingStatistic(Guid gameId) { }
        public void SubmitGotEndGameEvent() { }
        public GetStatResult ReadGameStatistic(Guid gameId, DateTime gameStartTime, uint? startRecNumber) => new GetStatResult(NOT_SUPPORTED);
        public LocalGameStatisticResult GetLocalGamesStats(CancellationToken cancellationToken = default) => new LocalGameStatisticResult(MacAddress, DeviceName);
        public Dictionary<uint, DeviceFileInfoResult> GetSlotFiles(uint slotNumber, IProgressNotifyModel progressModel) => new Dictionary<uint, DeviceFileInfoResult>();
        public IResult CleanStatistic() => Result.GenerateFail(NOT_SUPPORTED);
        public IResult DeleteFile(uint slotNumber, uint fileId) => Result.GenerateFail(NOT_SUPPORTED);
        public IResult ExecuteFile(uint slotNumber, uint fileId) => Result.GenerateFail(NOT_SUPPORTED);
        public IResult WriteParams(IParameterContractBase[] parameters) => Result.GenerateFail(NOT_SUPPORTED);
        public IResult SetServerControl(bool value) => Result.GenerateFail(NOT_SUPPORTED);
        public IResult SetGamePreset(ushort playerId, TeamValue teamColor, IParameterContractBase[] parameters, bool forceReset) => Result.GenerateFail(NOT_SUPPORTED);
        public IResult SetDeviceName(string deviceName) => Result.GenerateFail(NOT_SUPPORTED);
        public IResult SetTeamMask(TeamMask teamMask) => Result.GenerateFail(NOT_SUPPORTED);
        public IResult StartGame(Guid gameId, DateTime startTime, TimeSpan gameDuration) => Result.GenerateFail(NOT_SUPPORTED);
        public IResult StopGame() => Result.GenerateFail(NOT_SUPPORTED);
        public IResult SetPause(bool value) => Result.GenerateFail(NOT_SUPPORTED);
        public void Reset(uint slotNumber) { }

        /// <summary>Refreshes the parameter values every UPDATE_PERIOD while the device answers.</summary>
        public void RunMaintainingTask()
        {
            // Later calls return here, so at most one loop runs per device.
            if (_maintaining)
                return;
            _maintaining = true;
            // LongRunning hints to the scheduler that this blocking loop should get its own thread
            // rather than a pool thread.
            Task.Factory.StartNew(() =>
            {
                // Each pass sleeps UPDATE_PERIOD before reading, so the first refresh comes two
                // seconds after start. The loop ends once Dispose has run or DeviceState is
                // Failed.
                while (!_disposed && DeviceState != DeviceStateEnum.Failed)
                {
                    Thread.Sleep(UPDATE_PERIOD);
                    ReadParams();
                }
            }, TaskCreationOptions.LongRunning);
        }

        #endregion
    }
}
