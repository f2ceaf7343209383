/*
 * Represents one mobile player connected over UDP. Datagrams from the device arrive through
 * SubmitRequestFromDevice, are dispatched by command type, and are answered asynchronously through
 * the DeviceRequestsProcessor built for its endpoint, while StartGame and StopGame send
 * server-initiated requests and wait for the answer. A timer marks the device Disconnected after a
 * silence, and the loop from RunMaintainingTask resends a start or stop until the device accepts
 * it; the last start arguments, guarded by _gameParamsLock, are shared by StartGame, StopGame,
 * CheckGame replies and that loop. A cache from game start times to game ids is filled from LiteDB
 * at construction and by each started game, and lets history requests find the first game at or
 * after a given time and return its statistics in pages of at most MAX_DATA_TRANSFER_SIZE bytes.
 */
using ObreFen.Common;
using ObreFen.Common.Extensions;
using ObreFen.Common.Log;
using ObreFen.Data;
using ObreFen.Data.Database.Enities;
using ObreFen.Server.Log;
using ObreFen.Server.Statistic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using LogMessageType = ObreFen.Common.Log.LogMessageType;

namespace ObreFen.Server
{
   /// <summary>
   /// Implements both interfaces itself, so the same object holds the device state and answers the
   /// requests the device sends.
   /// </summary>
   internal class MobileDevice: IDevice, IDeviceRequestsHandler
    {
        /// <summary>
        /// Created with the constructor's endpoint and this device's log; its LastRequestTime
        /// drives the connection check, and its SendSync carries the start and stop requests.
        /// </summary>
        private readonly DeviceRequestsProcessor _requestProcessor;
        private readonly FileLog _serverLog;
        private readonly SemaphoreSlim _readWriteBarrier;
        private readonly MobilePlayerBindingRequestHandler _bindingHandler;

        /// <summary>
        /// Starts as Stopped. StartGame moves it to Starting and then to Started or Stopped, and
        /// StopGame moves it to Stopping and then to Stopped on an Ok answer. The maintenance loop
        /// reads it to decide whether to resend a start or a stop.
        /// </summary>
        private DeviceGameProcessingStatus _gameProcessingStatus = DeviceGameProcessingStatus.Stopped;
        private DeviceLog _deviceLog;

        /// <summary>
        /// Held as the concrete V11 factory; the cast in the constructor throws
        /// InvalidCastException for any other ICommunicationDataFactory.
        /// </summary>
        private readonly V11MobileDataFactory _dataFactory;
        private readonly Timer _connectionCheckTimer;

        /// <summary>
        /// _lock guards only the read of LastRequestTime in CheckConnectionState, and
        /// _gameParamsLock guards both start argument fields.
        /// </summary>
        private readonly object _lock = new object();
        private readonly object _gameParamsLock = new object();
        private readonly uint _deviceID;
        /// <summary>
        /// Arguments of the current game, or null when there is none; StopGame moves them to
        /// _prevGameStartArguments, whose GameId the loop uses to resend the stop request.
        /// </summary>
        private StartGameArguments _lastGameStartArguments;
        private StartGameArguments _prevGameStartArguments;
        /// <summary>
        /// Built history-statistics payloads keyed by the matched cache start time, so the pages a
        /// device requests one after another are cut from the same byte array instead of being
        /// rebuilt.
        /// </summary>
        private Dictionary<DateTime, byte[]> _getHistStatResponses = new Dictionary<DateTime, byte[]>();
        /// <summary>
        /// A device counts as lost after more than 5 seconds without a request, checked every 5000
        /// ms; the maintenance loop runs every 3000 ms, and one history page carries at most 3072
        /// bytes.
        /// </summary>
        public static readonly int LOST_CONNECTION_TIMEOUT_SEC = 5;
        public static readonly int CHECK_CONNECTION_TIMEOUT_MS = 5000;
        public static readonly int UPDATE_PERIOD = 3000;
        public static readonly int MAX_DATA_TRANSFER_SIZE = 3 * 1024;
        public static readonly int FILE_BUFFER_SIZE = 4 * 1024;

        /// <summary>
        /// Builds the device log and request processor first, since other members use them, then
        /// records identity, starts the connection timer and begins loading the statistics cache in
        /// the background. MacAddress is made from the eight bytes BitConverter gives for
        /// mobilePlayerId, in the machine's byte order.
        /// </summary>
        public MobileDevice(ICommunicationDataFactory dataFactory, UdpPipeline udpPipeline, uint deviceID, Guid serverId, IPEndPoint endPoint, ProtocolVersion version, ulong mobilePlayerId, int playerDbId, MobilePlayerBindingRequestHandler bindingHandler, FileLog serverLog)
        {
            _deviceLog = LogManager.GetDeviceLog(mobilePlayerId);
            _requestProcessor = new DeviceRequestsProcessor(udpPipeline, endPoint, _deviceLog);

            DeviceId = deviceID;
            _bindingHandler = bindingHandler;
            EndPoint = endPoint;
            _serverLog = serverLog;
            Version = version;
            _dataFactory = (V11MobileDataFactory)dataFactory;
            DeviceState = DeviceStateEnum.Connected;
            MobilePlayerId = mobilePlayerId;
            MacAddress = new PhysicalAddress(BitConverter.GetBytes(mobilePlayerId));
            PlayerDbId = playerDbId;
            _readWriteBarrier = new SemaphoreSlim(1);

            // A due time of 0 runs the first check right away on a thread-pool thread, then every
            // CHECK_CONNECTION_TIMEOUT_MS.
            _connectionCheckTimer = new Timer(x => 
            {
                CheckConnectionState();
            }, null,  0, CHECK_CONNECTION_TIMEOUT_MS);

            LoadGameStatCache();
        }

        /// <summary>
        /// Releases the timer and semaphore created in the constructor.
        /// </summary>
        public void Dispose()
        {
            _connectionCheckTimer.Dispose();
            _readWriteBarrier.Dispose();
        }

        public uint DeviceId { get; }

        public string DeviceName { get; internal set; }

        public PhysicalAddress MacAddress { get; private set; }

        public DeviceConnectionType ConnectionType => DeviceConnectionType.Wifi;

        public DeviceStateEnum DeviceState { get; private set; }

        public ProtocolVersion Version { get; private set; }

        public DeviceType Type => DeviceType.MobilePlayer;

        public bool IsLegacyDevice => false;

        public ILog DeviceLog => _deviceLog;
        public ulong MobilePlayerId { get; }
        public int PlayerDbId { get; }
        public bool IsEmulated => false;
        public bool IsInitialized { get; private set; }

        public IPEndPoint EndPoint { get; private set; }
        /// <summary>
        /// Set while a RunMaintainingTask loop runs and cleared only when that loop ends with an
        /// exception, so a second call does not start another loop.
        /// </summary>
        public bool _processingInProgress { get; private set; }
       

        public event Action<IDeviceUpdateArguments> DeviceUpdated; 


        /// <summary>
        /// Parsing is left to the V11 factory, which receives the current EndPoint together with
        /// the raw buffer.
        /// </summary>
        public IDatagram ReadResponse(ProtocolVersion version, byte[] buffer)
        {
            return _dataFactory.ReadResponsePackage(EndPoint, buffer);
        }

        /// <summary>
        /// Returns false only when the datagram is not a DatagramMobile; commands outside the
        /// listed cases are ignored but still reported as handled with true.
        /// </summary>
        public bool SubmitRequestFromDevice(IDatagram datagram)
        {
            var d = datagram as DatagramMobile;
            if (d == null) return false;

            switch (d.CommandType)
            {
                case MobileCommandType.KeepAlive:

                    ResponseToKeepAliveRequest();
                    break;

                case MobileCommandType.BindPlayer:

                    ResponseToBindingRequest(d, MobilePlayerBindingRequestType.Bind);

                    break;

                case MobileCommandType.UnbindPlayer:

                    ResponseToBindingRequest(d, MobilePlayerBindingRequestType.Unbind);

                    break;

                case MobileCommandType.GetGameStat:

                    ResponseToGetGameStat(d);

                    break;

                case MobileCommandType.GetHistStat:

                    ResponseToGetHistStat(d);
                    break;

                case MobileCommandType.ChangeName:

                    ResponseToChangeNameRequest(d);
                    break;

                case MobileCommandType.CheckGame:
                    ResponseToCheckGame(d);
                    break;
            }

            return true;
        }
        
        /// <summary>
        /// Replies without parameters; nothing in this class changes on a keep-alive.
        /// </summary>
        private void ResponseToKeepAliveRequest()
        {
            var res = _dataFactory.CreateKeepAliveResponse(EndPoint, null);
            _requestProcessor.SendAsync(res);
        }

        /// <summary>
        /// The payload starts with the 8-byte address of the device to bind or unbind; the binding
        /// handler delegate decides the status, which is sent back together with the request type.
        /// </summary>
        private void ResponseToBindingRequest(DatagramMobile datagram, MobilePlayerBindingRequestType requestType)
        {
            var macAddr = new PhysicalAddress(datagram.Data.GetBytes(8));
            var status = _bindingHandler(macAddr, this, requestType);
            var res = _dataFactory.CreateBindResponse(EndPoint, status, requestType, null);
            _requestProcessor.SendAsync(res);
        }

        private void ResponseToChangeNameRequest(DatagramMobile datagram)
        {
            // The payload is one length byte followed by that many name bytes decoded with
            // ToString1251, so a name is at most 255 bytes; a length byte of 5 reads the next 5
            // bytes.
            byte nameLength = datagram.Data.GetBytes(1)[0];
            var name = datagram.Data.GetBytes(nameLength).ToString1251();

            // The reply that follows is always Ok and does not depend on what subscribers do with
            // the name.
            ChangePlayerNameRequestReceived?.Invoke(name);

            var response = _dataFactory.CreateChangeNameResponse(EndPoint, DatagramStatus.Ok, null);
            _requestProcessor.SendAsync(response);
        }

        public event Action<string> ChangePlayerNameRequestReceived;
        public event Action<Guid> GameStatRequestReceived;

        /// <summary>
        /// The start parameters are rebuilt on each check, so start delay and remaining duration
        /// are computed from the current time rather than from when the game was started.
        /// </summary>
        private void ResponseToCheckGame(DatagramMobile datagram)
        {
            IDatagram response;

            // Reading and building under the lock keeps StopGame from clearing the arguments
            // halfway through.
            lock (_gameParamsLock)
            {
                if (_lastGameStartArguments == null)
                {
                    response = _dataFactory.CreateCheckGameResponse(EndPoint, DatagramStatus.NoActiveGame, null, null);
                }
                else
                {
                    var param = GetStartGameData(_lastGameStartArguments);
                    response = _dataFactory.CreateCheckGameResponse(EndPoint, DatagramStatus.Ok, _lastGameStartArguments.GameId, param);
                }
            }

            _requestProcessor.SendAsync(response);
        }

        /// <summary>
        /// Reads a Guid from the payload and raises GameStatRequestReceived; no reply is sent here,
        /// as the SubmitGameStatsToDevice overloads send it.
        /// </summary>
        private void ResponseToGetGameStat(DatagramMobile datagram)
        {
            var id = new Guid(datagram.Data.GetBytes<Guid>());
            GameStatRequestReceived?.Invoke(id);
        }

        /// <summary>
        /// Builds the game statistics reply. Team entries are numbered in the dictionary's
        /// enumeration order as TeamColor0, RatePoints0 and so on, and TeamsCount, the colours and
        /// Accuracy are narrowed to bytes. Each achievement is written as a ushort through
        /// BitConverterEx, so 3 achievements give AchievementsCount 3 followed by their codes in
        /// order.
        /// </summary>
        public void SubmitGameStatsToDevice(Guid gameId, byte teamPlace, byte globalPlace, Dictionary<TeamValue, int> teamRatePoints, DeviceGameStatistic deviceStatistic)
        {
            var param = new CommunicationDataParameters();
            param.Add("GameId", gameId);
            param.Add("TeamsCount", (byte)teamRatePoints.Count);

            for (int i = 0; i < teamRatePoints.Count; i++)
            {
                var rate = teamRatePoints.ElementAt(i);
                param.Add($"TeamColor{i}", (byte)rate.Key);
                param.Add($"RatePoints{i}", rate.Value);
            }

            param.Add("TeamPlace", teamPlace);
            param.Add("GlobalPlace", globalPlace);
            param.Add("CurrentTeamColor", (byte)deviceStatistic.TeamColor);
            param.Add("RatePoints", deviceStatistic.RatePoints);
            param.Add("DeathsCount", deviceStatistic.DeathsCount);
            param.Add("FragsCount", deviceStatistic.FragsCount);
            param.Add("TeammateKillsCount", deviceStatistic.TeammateKillsCount);
            param.Add("HitsCount", deviceStatistic.HitsCount);
            param.Add("RevivalsCount", deviceStatistic.RevivalsCount);
            param.Add("DeviceCapturingsCount", deviceStatistic.DeviceCapturingsCount);
            param.Add("ShotsCount", deviceStatistic.ShotsCount);
            param.Add("WoundsCount", deviceStatistic.WoundsCount);
            param.Add("TreatmentsCount", deviceStatistic.TreatmentsCount);
            param.Add("Accuracy", (byte)deviceStatistic.Accuracy);
            param.Add("AchievementsCount", (byte)deviceStatistic.Achievements.Count);
            param.Add("Achievements", deviceStatistic.Achievements.SelectMany(x => BitConverterEx.ToBytes((ushort)x)).ToArray());

            var response = _dataFactory.CreateGetGameStatsResponse(EndPoint, DatagramStatus.Ok, param);
            _requestProcessor.SendAsync(response);
        }

        /// <summary>
        /// Reply without parameters, used to send a bare status to a pending GetGameStat request.
        /// </summary>
        public void SubmitGameStatsToDevice(DatagramStatus status)
        {
            var response = _dataFactory.CreateGetGameStatsResponse(EndPoint, status, null);
            _requestProcessor.SendAsync(response);
        }

        /// <summary>
        /// Answers history-statistics requests page by page. The device sends a time offset in
        /// seconds from a fixed base date and a byte offset into the payload; the first cached game
        /// starting at or after that time is chosen, its payload is built once and kept in
        /// _getHistStatResponses, and each call returns the slice that starts at the byte offset.
        /// </summary>
        private void ResponseToGetHistStat(DatagramMobile datagram)
        {
            var buffer = datagram.Data;

            // Cache keys are UTC, and DateTime comparison ignores Kind, so this value is compared
            // with them as if it were UTC.
            var requestedTime = new DateTime(2000, 3, 1) + TimeSpan.FromSeconds(buffer.GetInt32());
            var cutOffDate = requestedTime.Truncate(TimeSpan.TicksPerMillisecond);
            var requestedSkip = buffer.GetUInt32();
            DateTime statsKey;
            lock (_gameStatsCache)
            {
                // FirstOrDefault yields DateTime.MinValue when no game starts at or after the
                // requested time, and that value is treated below as no match.
                statsKey = _gameStatsCache.Keys.OrderBy(x => x).FirstOrDefault(x => x >= cutOffDate);
            }

            if (!_getHistStatResponses.ContainsKey(statsKey))
            {
                // MinValue skips the lookup; with no statistics an empty Ok reply is sent and
                // nothing is cached.
                var stats = statsKey == DateTime.MinValue ? null : GetClosestToDate(statsKey);

                if (stats == null)
                {
                    var dat = _dataFactory.CreateGetGameHistStatsResponse(EndPoint, DatagramStatus.Ok, new byte[] { });
                    _requestProcessor.SendAsync(dat);
                    return;
                }

                var tmp = DeviceStatisticHelper.GetHistStatsBytes(stats, PlayerDbId);
                _getHistStatResponses.Add(statsKey, tmp);
            }

            var bytes = _getHistStatResponses[statsKey];
            // Example with a 7000-byte payload: skip 0 sends 3072 bytes with MoreData, skip 3072
            // sends 3072 with MoreData, and skip 6144 sends the last 856 with Ok. A skip past the
            // end is clamped to the length, giving an empty Ok page.
            var skipSize = (int)Math.Min(requestedSkip, (uint)bytes.Length);
            var dataSize = Math.Min(MAX_DATA_TRANSFER_SIZE, bytes.Length - skipSize);
            var buff = bytes.Skip(skipSize).Take(dataSize).ToArray();
            var status = (bytes.Length - skipSize) <= MAX_DATA_TRANSFER_SIZE ? DatagramStatus.Ok : DatagramStatus.MoreData;

            var data = _dataFactory.CreateGetGameHistStatsResponse(EndPoint, status, buff);
            _requestProcessor.SendAsync(data);
        }

        /// <summary>
        /// Runs on the timer thread and only ever marks the device Disconnected; it becomes
        /// Connected again only in StartGame or after a failed StopGame.
        /// </summary>
        private void CheckConnectionState()
        {
            DateTime lastRequestTime;

            lock (_lock)
            {
                lastRequestTime = _requestProcessor.LastRequestTime;
            }

            // The gap is measured from DateTime.Now; more than LOST_CONNECTION_TIMEOUT_SEC
            // seconds, for example 5.2 s, disconnects the device.
            if ((DateTime.Now - lastRequestTime).TotalSeconds > LOST_CONNECTION_TIMEOUT_SEC)
            {
                DeviceState = DeviceStateEnum.Disconnected;
            }
        }

        /// <summary>
        /// Records the arguments before sending, so a failed or refused start can be replayed with
        /// the same arguments. A missing answer or a critical status marks the device Disconnected
        /// and Stopped and returns a failure. Any other answer returns success even if its status
        /// is not Ok, in which case the state stays Stopped and a running maintenance loop retries.
        /// </summary>
        public IResult StartGame(Guid gameId, int delayTime, DateTime startTime, StartGameParameters parameters, PhysicalAddress bindedDeviceId)
        {
            _gameProcessingStatus = DeviceGameProcessingStatus.Starting;
            DeviceState = DeviceStateEnum.Connected;

            CommunicationDataParameters args;
            lock (_gameParamsLock)
            {
                _lastGameStartArguments = new StartGameArguments(gameId, delayTime, startTime, parameters, bindedDeviceId);
                args = GetStartGameData(_lastGameStartArguments);
            }

            var req = _dataFactory.CreateStartGameRequest(EndPoint, gameId, args); 
            var ans = _requestProcessor.SendSync(req);
            if (ans.Data == null || ans.Data.Status.CriticalError())
            {
                DeviceState = DeviceStateEnum.Disconnected;
                _gameProcessingStatus = DeviceGameProcessingStatus.Stopped;
                _deviceLog.Debug("No answer to StartGame request: Status = " + (ans.Data?.Status.ToString() ?? "n/a"));
                return DeviceOperationResult.GenerateFail(ans.Data, "Error while starting the game");
            }

            _gameProcessingStatus = ans.Data.Status == DatagramStatus.Ok ? DeviceGameProcessingStatus.Started : DeviceGameProcessingStatus.Stopped;
            // The start time is stored as UTC truncated with TicksPerMillisecond, the same form
            // LoadGameStatCache uses, so a game loaded from the database and one just started
            // share one key; an existing key is left unchanged.
            var cutOffDate = startTime.ToUniversalTime().Truncate(TimeSpan.TicksPerMillisecond);

            lock (_gameStatsCache)
            {
                if (!_gameStatsCache.ContainsKey(cutOffDate))
                {
                    _gameStatsCache.Add(cutOffDate, gameId);
                }
            }

            return Result.GenerateSuccess();
        }

        /// <summary>
        /// Converts stored start arguments into start-game parameters, recomputing delays against
        /// UtcNow. Example: a 600-second game starting in 30 s gives StartDelay 30 and GameDuration
        /// 600, while the same game 120 s after its start gives StartDelay 0 and GameDuration 480,
        /// the remaining time.
        /// </summary>
        private CommunicationDataParameters GetStartGameData(StartGameArguments args)
        {
            var now = DateTime.UtcNow;
            var startDelay = args.StartTime <= now ?
                 0 : (int)Math.Round((args.StartTime - now).TotalSeconds);
            var endDelay = args.StartTime < now ?
                (int)Math.Round((args.Parameters.GameDuration - (now - args.StartTime)).TotalSeconds) : (int)args.Parameters.GameDuration.TotalSeconds;

            var param = new CommunicationDataParameters();
            param.Add("StartTime", args.StartTime.ToUniversalTime().ToIntSecondsForTransfer());
            param.Add("GameDuration", endDelay);
            param.Add("ScenarioType", (byte)ScenarioType.Strike);

            // The parameters of the device named by BindedDeviceId supply the player's team and
            // role; First throws if none match.
            var bindedDeviceStartParam = args.Parameters.DeviceStartParameters.First(x => x.DeviceId == args.BindedDeviceId);
            var playerRoleCode = bindedDeviceStartParam.PlayerRole.Code.ToBytes1251WithLength();
            var scenarioName = args.Parameters.Scenario.DisplayName.ToBytes1251WithLength();

            // Offsets come from byte lengths: ScenarioNameIdx is 28 plus 3 per team plus the role
            // code's length plus 1, the scenario name sits there, and each team name follows the
            // previous one. Example: 2 teams, a 4-byte role code and a 10-byte scenario name give
            // 39, then team names at 49 and at 49 plus the first name's length.
            int teamNamesIdx = 7 * 4 + 3 * args.Parameters.TeamStartParameters.Length + playerRoleCode.Length + 1; //4 bytes transfer
            param.Add("ScenarioNameIdx", (ushort)teamNamesIdx);
            param.Add("TeamCount", (byte)args.Parameters.TeamStartParameters.Length);
            int curIdx = teamNamesIdx + scenarioName.Length;

            var teams = new List<byte>();

            for (int i = 0; i < args.Parameters.TeamStartParameters.Length; i++)
            {
                int startIdx = curIdx + teams.Count;

                var bytes = args.Parameters.TeamStartParameters[i].TeamName.ToBytes1251WithLength();
                teams.AddRange(bytes);

                param.Add($"TeamColor{i}", (byte)args.Parameters.TeamStartParameters[i].TeamColor);
                param.Add($"TeamNameIdx{i}", (ushort)startIdx);
            }

            param.Add("PlayerTeamColor", (byte)bindedDeviceStartParam.TeamColor);
            param.Add("PlayerRoleCode", playerRoleCode);
            param.Add("ScenarioName", scenarioName);
            param.Add("TeamNames", teams.ToArray());
            param.Add("StartDelay", startDelay);
            return param;
        }

        /// <summary>
        /// Clears the current arguments first, keeping them in _prevGameStartArguments, so
        /// CheckGame reports no active game and the maintenance loop stops restarting the game. On
        /// no answer or a critical status the state stays Stopping and a failure is returned, so
        /// the loop resends the stop; only an Ok answer moves to Stopped, though any non-critical
        /// answer returns success.
        /// </summary>
        public IResult StopGame(Guid gameId)
        {
            lock (_gameParamsLock)
            {
                // A repeated call after the arguments were cleared keeps the earlier
                // _prevGameStartArguments rather than overwriting them with null.
                if (_lastGameStartArguments != null)
                {
                    _prevGameStartArguments = _lastGameStartArguments;
                }
                _lastGameStartArguments = null;
            }

            _gameProcessingStatus = DeviceGameProcessingStatus.Stopping;

            var req = _dataFactory.CreateStopGameRequest(EndPoint, gameId, null);
            var ans = _requestProcessor.SendSync(req);

            if (ans.Data == null || ans.Data.Status.CriticalError())
            {
                DeviceState = DeviceStateEnum.Connected;
                _deviceLog.Debug("No answer to StopGame request: Status = " + (ans.Data?.Status.ToString() ?? "n/a"));
                return DeviceOperationResult.GenerateFail(ans.Data, "Error while stoping the game");
            }

            if (ans.Data.Status == DatagramStatus.Ok)
            {
                _gameProcessingStatus = DeviceGameProcessingStatus.Stopped;
            }

            return Result.GenerateSuccess();
        }

        /// <summary>
        /// Only the EndPoint property changes; responses and requests created afterwards are
        /// addressed to it.
        /// </summary>
        public void UpdateEndPoint(IPEndPoint endPoint)
        {
            EndPoint = endPoint;
        }

        /// <summary>
        /// Starts at most one background loop per device. Every UPDATE_PERIOD ms it resends
        /// StartGame while a game is remembered but the state is Stopped, and resends StopGame
        /// while the state is Stopping. The loop ends only through an exception, which is logged
        /// and clears the flag so a later call can start a new loop.
        /// </summary>
        public void RunMaintainingTask()
        {
            if (_processingInProgress) return;
            _processingInProgress = true;

            Task.Factory.StartNew(() => 
            {
                try
                {
                    while (true)
                    {
                        // StartGame takes _gameParamsLock again on this same thread; C# locks are
                        // re-entrant, so this does not deadlock, and StopGame cannot clear the
                        // arguments while the retry runs.
                        lock (_gameParamsLock)
                        {
                            if (_gameProcessingStatus == DeviceGameProcessingStatus.Stopped &&
                                _lastGameStartArguments != null)
                            {
                                StartGame(_lastGameStartArguments.GameId, _lastGameStartArguments.DelayTime, _lastGameStartArguments.StartTime, _lastGameStartArguments.Parameters, _lastGameStartArguments.BindedDeviceId);
                            }
                        }

                        if (_gameProcessingStatus == DeviceGameProcessingStatus.Stopping)
                        {
                            StopGame(_prevGameStartArguments.GameId);
                        }

                        Thread.Sleep(UPDATE_PERIOD);
                    }
                }
                catch (Exception ex)
                {
                    _processingInProgress = false;
                    _serverLog.Exception(ex);
                }
            });
        }

        
        // Start times of this device's player's games, loaded from the database and added as games start.
        private readonly Dictionary<DateTime, Guid> _gameStatsCache = new Dictionary<DateTime, Guid>();

        public bool _loadingCacheInProgress { get; private set; }

        /// <summary>
        /// Fills _gameStatsCache in the background from this player's stored game statistics, so
        /// the constructor does not wait for the database; history requests made before it finishes
        /// see only the games added so far.
        /// </summary>
        private void LoadGameStatCache()
        {
            if(_loadingCacheInProgress) return;
            _loadingCacheInProgress = true;

            Task.Factory.StartNew(() => 
            {
                try
                {
                    // Loads this player's per-device statistics with their team and game records
                    // included, then keeps the game records ordered by start time.
                    var list = LiteDbExiension.GetList<DeviceGameStatisticData>(DeviceGameStatisticData.Include(x => x.TeamStatistic).Include(x => x.TeamStatistic.GameStatistic),
                                                                                                LiteDB.Query.EQ("Player.$id", PlayerDbId)).ToList()
                                                                                      .Select(x => x.TeamStatistic.GameStatistic).OrderBy(x => x.GameStartTime);

                    foreach (var item in list)
                    {
                        // Same UTC-and-truncate form as StartGame, so both sources agree on keys;
                        // when two games share a key, the one listed first stays.
                        var cutOffDate = item.GameStartTime.ToUniversalTime().Truncate(TimeSpan.TicksPerMillisecond);

                        lock (_gameStatsCache)
                        {
                            if (!_gameStatsCache.ContainsKey(cutOffDate))
                            {
                                _gameStatsCache.Add(cutOffDate, item.GameId);
                            }
                        }
                    }
                    _loadingCacheInProgress = false;
                }
                catch (Exception ex)
                {
                    _loadingCacheInProgress = false;
                    _serverLog.Exception(ex);
                    
                }
            });
        }

        /// <summary>
        /// Returns the game statistics for the earliest cached start time at or after input, or
        /// null when there is none. The id is read under the cache lock, and the statistics are
        /// looked up after the lock is released.
        /// </summary>
        public GameStatisticData GetClosestToDate(DateTime input)
        {
            Guid statsId;
            lock (_gameStatsCache)
            {
                var cutOffDate = _gameStatsCache.Keys.OrderBy(x => x).FirstOrDefault(x => x >= input);
                if (cutOffDate == DateTime.MinValue) return null;

                statsId = _gameStatsCache[cutOffDate];
            }

            return GameStatisticData.First(x => x.GameId == statsId);
        }


        /// <summary>
        /// Writes to this device's log and pushes the same message to the terminal log, labelled
        /// with the device name and MAC address.
        /// </summary>
        public void Log(string message, LogMessageType type)
        {
            _deviceLog.Debug(message);
            TerminalLog.Instance.PushTerminalMessage(MacAddress, type, $"{DeviceName}({MacAddress})", message, Colors.Green);
        }

        /// <summary>
        /// Immutable record of one StartGame call, kept so CheckGame replies and maintenance-loop
        /// retries can rebuild the start parameters later.
        /// </summary>
        private class StartGameArguments
        {
            public Guid GameId { get; }
            public int DelayTime { get; }
            public DateTime StartTime { get; }
            public StartGameParameters Parameters { get; }

            //Mac address of device that holds the game data
            public PhysicalAddress BindedDeviceId { get; }

            public StartGameArguments(Guid gameId, int delayTime, DateTime startTime, StartGameParameters parameters, PhysicalAddress bindedDeviceId)
            {
                GameId = gameId;
                DelayTime = delayTime;
                StartTime = startTime;
                Parameters = parameters;
                BindedDeviceId = bindedDeviceId;
            }
        }
    }
}
