/*
 * The UDP server the game devices announce themselves to: one UdpPipeline per protocol version,
 * on that version's port. A device's Info datagram is answered with a registration request; once
 * the device accepts it, it is kept as LegacyDevice (V1.0), FieldDevice or ObreFenDevice (V1.1)
 * or MobileDevice (the players' app), and datagrams from its end point go to it. Devices that
 * stop answering are dropped. The server runs the GameEngine for the devices in a game and owns
 * the BleController, whose found and lost devices are registered and removed like the others.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ObreFen.Ble;
using ObreFen.Common;
using ObreFen.Common.Extensions;
using ObreFen.Data.Database.Enities;
using ObreFen.Server.Common.Strategies;

namespace ObreFen.Server
{
    /// <summary>
    /// The pipelines call back into this class as their router: each incoming packet is matched to
    /// a device by the sender's end point through _handlers, so that map has to follow every end
    /// point change a device makes.
    /// </summary>
    public class ObreFenServer : IDeviceRequestsRouter, IDisposable
    {
        /// <summary>
        /// Passed to every UdpPipeline as its reply timeout and its attempt count.
        /// </summary>
        private const int TIMEOUT_MS = 1000;
        private const int TRY_COUNT = 3;
        /// <summary>
        /// Interval between sweeps for lost or failed devices, so a dead device can stay listed for
        /// up to about two seconds.
        /// </summary>
        private static readonly TimeSpan CHECK_DEVICES_PERIOD = TimeSpan.FromSeconds(2);

        private readonly FileLog _log;
        /// <summary>
        /// Created once per server instance and kept across Restart; it is sent in every
        /// registration request and given to each MobileDevice.
        /// </summary>
        private readonly Guid _serverId = Guid.NewGuid();
        private readonly ICommunicationDataProcessingStrategy _strategy = new CommunicationDataProcessingStrategy();
        private readonly GameEngine _gameEngine;
        /// <summary>
        /// Holds only devices whose registration and initialization both succeeded, keyed by MAC
        /// through ServerPhysicalAddressComparer.
        /// </summary>
        private readonly ConcurrentDictionary<PhysicalAddress, IDevice> _devices = new ConcurrentDictionary<PhysicalAddress, IDevice>(new ServerPhysicalAddressComparer());
        /// <summary>
        /// MACs whose registration is in progress; the byte value is unused. It keeps two Info
        /// datagrams from one device from starting two registrations at once.
        /// </summary>
        private readonly ConcurrentDictionary<PhysicalAddress, byte> _registering = new ConcurrentDictionary<PhysicalAddress, byte>(new ServerPhysicalAddressComparer());
        /// <summary>
        /// Maps a sender end point to the device that reads its datagrams; UpdateDevice keeps one
        /// entry per device by dropping the device's older end points.
        /// </summary>
        private readonly ConcurrentDictionary<IPEndPoint, IDeviceRequestsHandler> _handlers = new ConcurrentDictionary<IPEndPoint, IDeviceRequestsHandler>(new IPEndPointComparer());
        /// <summary>
        /// BLE devices are keyed by Bluetooth address and kept apart from _devices, so neither
        /// Restart nor CheckDevices touches them.
        /// </summary>
        private readonly ConcurrentDictionary<ulong, BluetoothLEDeviceDisplay> _bleDevices = new ConcurrentDictionary<ulong, BluetoothLEDeviceDisplay>();
        private readonly List<UdpPipeline> _pipelines = new List<UdpPipeline>();
        /// <summary>
        /// Shared with the BleController; cancelling it in Dispose also ends the CheckDevices loop.
        /// </summary>
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly BleController _bleController;

        public ObreFenServer(FileLog log)
        {
            _log = log;
            _gameEngine = new GameEngine(log);
            _bleController = new BleController(log, _cancellation);
            _bleController.OnBleDeviceFound += OnBleDeviceFound;
            _bleController.OnBleDeviceLost += OnBleDeviceLost;
        }

        public event Action<IDeviceContract> DeviceRegistered;
        public event Action<IDeviceContract> DeviceRemoved;

        /// <summary>
        /// CheckDevices runs on the thread pool until Dispose cancels it.
        /// </summary>
        public void Run()
        {
            StartPipelines();
            _bleController.StartSearch();
            Task.Run(CheckDevices);
        }

        /// <summary>
        /// Pipelines are stopped first, so no Info datagram can re-register a device while removal
        /// runs; each removal raises DeviceRemoved. BLE devices and the CheckDevices loop keep
        /// running.
        /// </summary>
        public void Restart()
        {
            StopPipelines();
            foreach (var device in _devices.ToArray())
                RemoveDevice(device.Key, device.Value);
            StartPipelines();
        }

        public IEnumerable<IDevice> GetDevices() => _devices.Values.ToList();

        /// <summary>
        /// The null check is needed because ConcurrentDictionary.TryGetValue throws on a null key.
        /// </summary>
        public IDevice GetDevice(PhysicalAddress macAddress) => macAddress != null && _devices.TryGetValue(macAddress, out var device) ? device : null;

        public IEnumerable<IDevice> GetBleDevices() => _bleDevices.Values.ToList();

        /// <summary>
        /// Matches BLE devices by MAC with the server's comparer; entries without a MAC never
        /// match.
        /// </summary>
        public IDevice GetBleDevice(PhysicalAddress macAddress) => _bleDevices.Values.FirstOrDefault(x => x.MacAddress != null && new ServerPhysicalAddressComparer().Equals(x.MacAddress, macAddress));

        #region Game

        /// <summary>
        /// Ids that are unknown or not playable are silently left out, so a game can start with
        /// fewer devices than requested.
        /// </summary>
        public IResult StartGame(StartGameParameters parameters) => _gameEngine.StartGame(parameters, GetPlayableDevices(parameters.DeviceStartParameters.Select(x => x.DeviceId)));

        public IResult AddDeviceToGame(PhysicalAddress[] deviceIds) => _gameEngine.AddDeviceToGame(GetPlayableDevices(deviceIds));

        public IResult ReplaceDevice(PhysicalAddress oldDeviceId, PhysicalAddress newDeviceId)
        {
            var oldDevice = GetDevice(oldDeviceId) as IPlayableDevice;
            var newDevice = GetDevice(newDeviceId) as IPlayableDevice;
            // Both devices must be registered and playable, or the engine is not called at all.
            return oldDevice == null || newDevice == null ? Result.GenerateFail("Device not found") : _gameEngine.ReplaceDevice(oldDevice, newDevice);
        }

        public IResult StopGame() => _gameEngine.StopGame();

        public IResult StopReadGameStatistic() => _gameEngine.StopReadGameStatistic();

        /// <summary>
        /// Null when no game has been started.
        /// </summary>
        public IScenarioDataContract GetLastGameScenario() => _gameEngine.CurrentGame?.Scenario;

        /// <summary>
        /// GetDevice gives null for an unknown id; OfType drops those nulls along with non-playable
        /// devices and keeps the order of the ids.
        /// </summary>
        private List<IPlayableDeviceContract> GetPlayableDevices(IEnumerable<PhysicalAddress> deviceIds) => deviceIds.Select(GetDevice).OfType<IPlayableDevice>().Cast<IPlayableDeviceContract>().ToList();

        #endregion

        #region Registration

        /// <summary>
        /// Runs for each Info datagram. A known MAC only updates routing and state; an unknown MAC
        /// is registered unless a registration for it is already running, in which case the
        /// datagram is dropped and the device is handled on a later announcement. Parse and
        /// registration errors are logged and swallowed.
        /// </summary>
        private void OnInfoReceived(UdpPipeline pipeline, IDatagram datagram)
        {
            try
            {
                var info = _strategy.PackageToDeviceInfo(pipeline.Version, datagram);
                if (_devices.TryGetValue(info.MacAddress, out var knownDevice))
                {
                    UpdateDevice(knownDevice, datagram);
                }
                else if (_registering.TryAdd(info.MacAddress, 0))
                {
                    try
                    {
                        Register(pipeline, datagram, info);
                    }
                    finally
                    {
                        // Released in finally so that a Register that throws does not block that
                        // MAC from registering again.
                        _registering.TryRemove(info.MacAddress, out _);
                    }
                }
            }
            catch (Exception e)
            {
                _log.Debug($"Info datagram from {datagram.EndPoint} dropped: {e.Message}");
            }
        }

        /// <summary>
        /// Sends the registration request synchronously, builds the device class for the version
        /// and type, then lets the device fetch its parameters. The device enters _devices only
        /// after all of this succeeds.
        /// </summary>
        private void Register(UdpPipeline pipeline, IDatagram datagram, IDeviceRegistrationInfo info)
        {
            var version = pipeline.Version;
            var parameters = new CommunicationDataParameters().Add("RecvTime", datagram.ReceivedFileTimeUtc);
            // For the mobile app, DeviceName carries the phone number. GetMobilePlayer never
            // returns null, so player is set whenever the version is V11_Mobile.
            var player = version == ProtocolVersion.V11_Mobile ? GetMobilePlayer(info.DeviceName) : null;
            if (player != null)
                parameters.Add("PlayerName", (player.NickName ?? string.Empty).ToBytes1251WithLength());

            var request = _strategy.CreateRegistRequest(version, info.DeviceType, _serverId, datagram.EndPoint, 0, parameters);
            var answer = pipeline.SendSync(request, _log);
            // On a failed send, Data is null; the short-circuit means Status is read only when the
            // answer is Ok.
            if (!answer.Ok || answer.Data.Status.CriticalError())
            {
                _log.Debug($"Device {info.MacAddress} at {datagram.EndPoint} is not registered: {answer.Message}{answer.Data?.Status}");
                return;
            }

            var factory = _strategy.GetDataFactory(version, info.DeviceType);
            var endPoint = datagram.EndPoint;
            IDevice device;
            // The version is checked first: every V1.0 device becomes LegacyDevice whatever its
            // type. Of the other versions, the mobile app becomes MobileDevice, physical field
            // types become FieldDevice, and anything else becomes ObreFenDevice.
            if (version == ProtocolVersion.V10)
                device = new LegacyDevice(factory, pipeline, info.DeviceId, info.MacAddress, info.DeviceName, version, endPoint, _log, info.UniqueId);
            else if (version == ProtocolVersion.V11_Mobile)
                device = new MobileDevice(factory, pipeline, info.DeviceId, _serverId, endPoint, version, info.UniqueId, player.Id, OnMobilePlayerBinding, _log) { DeviceName = player.NickName };
            else if (info.DeviceType.IsOfPhysicalType(DeviceType.FieldDevice))
                device = new FieldDevice(factory, pipeline, info.DeviceId, info.MacAddress, info.DeviceType, endPoint, version, _log, info.UniqueId);
            else
                device = new ObreFenDevice(factory, pipeline, info.DeviceId, info.MacAddress, info.DeviceType, endPoint, version, _log, info.UniqueId);

            // The handler is added before InitializeDeviceValues, so datagrams from this end point
            // already reach the device while it is being initialized.
            _handlers[endPoint] = (IDeviceRequestsHandler)device;
            if (device is IPlayableDevice playable && !playable.InitializeDeviceValues())
            {
                _log.Debug($"Device {info.MacAddress} at {endPoint} did not give its parameters");
                _handlers.TryRemove(endPoint, out _);
                device.Dispose();
                return;
            }

            // Only here does the device become visible to GetDevice, to games and to CheckDevices.
            _devices[info.MacAddress] = device;
            (device as IPlayableDevice)?.RunMaintainingTask();
            (device as MobileDevice)?.RunMaintainingTask();
            _log.Info($"Device registered: {device}");
            DeviceRegistered?.Invoke(device);
        }

        /// <summary>A known device announced itself again: follow its end point and synchronize its clock.</summary>
        private void UpdateDevice(IDevice device, IDatagram datagram)
        {
            // Entries for the device's older end points are dropped first, so packets from an
            // address it has left no longer reach it.
            foreach (var handler in _handlers.Where(x => x.Value == device && !x.Key.Equals(datagram.EndPoint)))
                _handlers.TryRemove(handler.Key, out _);
            _handlers[datagram.EndPoint] = (IDeviceRequestsHandler)device;

            // Only ObreFenDevice gets a clock sync from the receive time. A device matching none
            // of these cases only gets the routing change above.
            switch (device)
            {
                case ObreFenDevice obreFenDevice:
                    obreFenDevice.UpdateEndPoint(datagram.EndPoint);
                    obreFenDevice.Sync(datagram.ReceivedFileTimeUtc);
                    break;
                case LegacyDevice legacyDevice:
                    legacyDevice.EndPoint = datagram.EndPoint;
                    break;
                case MobileDevice mobileDevice:
                    mobileDevice.UpdateEndPoint(datagram.EndPoint);
                    break;
            }
        }

        /// <summary>The player a phone plays as, found by the phone number the app announces; a new player (with a random nickname) for a new number.</summary>
        private static PlayerData GetMobilePlayer(string phoneNumber)
        {
            var player = PlayerData.GetList(x => x.PhoneNumber == phoneNumber).FirstOrDefault();
            if (player == null)
            {
                player = new PlayerData { PhoneNumber = phoneNumber, NickName = PlayerAssignment.GetRandomNickName(), LastVisitDate = DateTime.UtcNow };
                PlayerData.Insert(player);
            }
            return player;
        }

        /// <summary>
        /// Called by a MobileDevice to bind or unbind its player to a target device. Bind reports
        /// the outcome of AssignPlayer. Any other request clears the assignment only when it came
        /// from this same phone, and returns Ok either way.
        /// </summary>
        private DatagramStatus OnMobilePlayerBinding(PhysicalAddress deviceId, MobileDevice mobilePlayer, MobilePlayerBindingRequestType requestType)
        {
            if (!(GetDevice(deviceId) is IPlayerAssignedDevice device))
                return DatagramStatus.DeviceNotFound;
            if (requestType == MobilePlayerBindingRequestType.Bind)
                return device.AssignPlayer(new PlayerAssignment(PlayerData.GetById(mobilePlayer.PlayerDbId), mobilePlayer)) ? DatagramStatus.Ok : DatagramStatus.Fail;
            if ((device.Player as PlayerAssignment)?.MobilePlayer == mobilePlayer)
                device.AssignPlayer(new PlayerAssignment(null));
            return DatagramStatus.Ok;
        }

        /// <summary>
        /// The sweep runs before the first wait. Cancellation makes Delay throw; the exception is
        /// caught, and the while condition then ends the loop.
        /// </summary>
        private async Task CheckDevices()
        {
            while (!_cancellation.IsCancellationRequested)
            {
                foreach (var device in _devices.Where(x => x.Value.DeviceState == DeviceStateEnum.Lost || x.Value.DeviceState == DeviceStateEnum.Failed).ToArray())
                    RemoveDevice(device.Key, device.Value);
                try
                {
                    await Task.Delay(CHECK_DEVICES_PERIOD, _cancellation.Token);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        /// <summary>
        /// TryRemove succeeds only once, so when Restart and CheckDevices race for the same device,
        /// only one of them disposes it and raises DeviceRemoved.
        /// </summary>
        private void RemoveDevice(PhysicalAddress macAddress, IDevice device)
        {
            if (!_devices.TryRemove(macAddress, out _))
                return;
            foreach (var handler in _handlers.Where(x => x.Value == device).ToArray())
                _handlers.TryRemove(handler.Key, out _);
            device.Dispose();
            _log.Info($"Device removed: {device}");
            DeviceRemoved?.Invoke(device);
        }

        /// <summary>
        /// BLE devices without a MAC are ignored, as are repeats of a Bluetooth address already
        /// known; found devices raise the same DeviceRegistered event as UDP devices.
        /// </summary>
        private void OnBleDeviceFound(BluetoothLEDeviceDisplay device)
        {
            if (device.MacAddress != null && _bleDevices.TryAdd(device.BluetoothAddress, device))
                DeviceRegistered?.Invoke(device);
        }

        private void OnBleDeviceLost(BluetoothLEDeviceDisplay device)
        {
            if (_bleDevices.TryRemove(device.BluetoothAddress, out _))
                DeviceRemoved?.Invoke(device);
        }

        #endregion

        #region Router and pipelines

        /// <summary>
        /// When the sender's end point belongs to a device of this pipeline's version, that device
        /// parses the packet; otherwise the strategy does. Any exception is turned into
        /// DatagramV11.Fail instead of reaching the pipeline.
        /// </summary>
        public IDatagram ReadResponse(ProtocolVersion version, UdpReceiveResult receivedPacket)
        {
            try
            {
                return _handlers.TryGetValue(receivedPacket.RemoteEndPoint, out var handler) && ((IDeviceContract)handler).Version == version
                    ? handler.ReadResponse(version, receivedPacket.Buffer)
                    : _strategy.ReadResponsePackage(version, receivedPacket.RemoteEndPoint, receivedPacket.Buffer);
            }
            catch (Exception)
            {
                return DatagramV11.Fail;
            }
        }

        /// <summary>
        /// False when no device is mapped to the sender's end point, or when the device refuses the
        /// request.
        /// </summary>
        public bool SubmitRequestFromDevice(IDatagram datagram) => _handlers.TryGetValue(datagram.EndPoint, out var handler) && handler.SubmitRequestFromDevice(datagram);

        /// <summary>
        /// A version whose port cannot be bound is logged and skipped, so the server keeps running
        /// on the other ports. A pipeline is kept only after Run succeeds.
        /// </summary>
        private void StartPipelines()
        {
            foreach (var version in ProtocolVersion.AvailableVersions)
            {
                try
                {
                    var pipeline = new UdpPipeline(version, version.Port, TIMEOUT_MS, TRY_COUNT, this, _log);
                    pipeline.InfoReceived += OnInfoReceived;
                    pipeline.Run();
                    _pipelines.Add(pipeline);
                }
                catch (SocketException e)
                {
                    _log.Debug($"Unable to listen to {version} devices on port {version.Port}: {e.Message}");
                }
            }
        }

        /// <summary>
        /// The handler is unsubscribed before stopping, so a late Info datagram cannot start a
        /// registration. Clearing the list lets StartPipelines create fresh pipelines.
        /// </summary>
        private void StopPipelines()
        {
            foreach (var pipeline in _pipelines)
            {
                pipeline.InfoReceived -= OnInfoReceived;
                pipeline.Stop();
            }
            _pipelines.Clear();
        }

        /// <summary>
        /// Unlike RemoveDevice, this disposes devices without raising DeviceRemoved.
        /// </summary>
        public void Dispose()
        {
            _cancellation.Cancel();
            StopPipelines();
            foreach (var device in _devices.Values)
                device.Dispose();
            _devices.Clear();
            _handlers.Clear();
            _bleController.Dispose();
        }

        #endregion
    }
}
