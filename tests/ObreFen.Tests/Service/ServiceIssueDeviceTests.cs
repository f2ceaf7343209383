using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using ObreFen.Ble;
using ObreFen.Common;
using ObreFen.DeviceEmulator;
using ObreFen.Service;
using WindowsStandIn;
using Xunit;
using static ObreFen.Tests.Service.ServiceFixture;

namespace ObreFen.Tests.Service
{
    /// <summary>
    /// Device jobs through the run's one ObreFenService: the device list with Bluetooth devices,
    /// and a stopped offline statistic read. Emulated devices and simulated peripherals use 02-17-...
    /// </summary>
    [Collection("Database")]
    public class ServiceIssueDeviceTests : IDisposable
    {
        readonly ObreFenService _service = ServiceFixture.Service;
        readonly List<EmulatedDevice> _emulators = new List<EmulatedDevice>();

        private static PhysicalAddress Mac(byte id) => PhysicalAddress.Parse($"02-17-00-00-00-{id:X2}");

        private IDeviceContract[] Listed(byte id) => _service.GetConnectedDevices().Result.Where(x => ServerPhysicalAddressComparer.Default.Equals(x.MacAddress, Mac(id))).ToArray();

        private IDeviceContract ConnectWeapon(byte id)
        {
            var emulator = new EmulatedDevice(DeviceKind.Complex, Mac(id), "Weapon " + id);
            _emulators.Add(emulator);
            emulator.Start();
            WaitUntil(() => Listed(id).Any(x => x.ConnectionType == DeviceConnectionType.Udp && x.IsInitialized), "the weapon did not connect");
            return Listed(id).Single();
        }

        // Advertises the V11 service; its manufacturer data (company 0x1702, then 00 00 00 id) is MAC 02-17-00-00-00-<id>.
        private static SimulatedPeripheral Peripheral(byte id)
        {
            var peripheral = new SimulatedPeripheral { BluetoothAddress = 0xB1E000001700UL + id };
            peripheral.ServiceUuids.Add(ProtocolVersion.V11.BleServiceUuid);
            peripheral.ManufacturerData[0x1702] = new byte[] { 0, 0, 0, id };
            return peripheral;
        }

        [Fact]
        public void BluetoothDevicesFoundBeforeAreListedOnce()
        {
            var registered = new ConcurrentBag<IDeviceContract>();
            Action<IDeviceContract> onRegistered = registered.Add;
            _service.DeviceRegistered += onRegistered;
            var alone = Peripheral(0x01);
            var twin = Peripheral(0x02);
            try
            {
                var weapon = ConnectWeapon(0x02);
                BleRadio.Place(alone);
                BleRadio.Place(twin);
                WaitUntil(() => registered.OfType<BluetoothLEDeviceDisplay>().Count(x => x.BluetoothAddress == alone.BluetoothAddress || x.BluetoothAddress == twin.BluetoothAddress) == 2,
                    "the Bluetooth devices were not found");

                Assert.Equal(DeviceConnectionType.Bluetooth, Assert.Single(Listed(0x01)).ConnectionType);
                // The weapon that also advertises over Bluetooth is listed once, as the network device.
                Assert.Same(weapon, Assert.Single(Listed(0x02)));
            }
            finally
            {
                BleRadio.Remove(alone);
                BleRadio.Remove(twin);
                _service.DeviceRegistered -= onRegistered;
            }
        }

        [Fact]
        public async Task StoppingAnOfflineStatisticReadStopsTheDeviceRead()
        {
            var device = ConnectWeapon(0x10);
            var emulator = _emulators[0];
            var parameters = new StartGameParameters(TeamMask.Red, TimeSpan.FromMinutes(10), TimeSpan.Zero, await _service.GetLastOrDefaultScenario("en-US"),
                new[] { new DeviceStartGameParameter(device.MacAddress, 1, TeamValue.Red, null) }, new[] { new TeamStartGameParameter(TeamValue.Red, "Red") });
            Assert.True((await _service.StartGame(parameters)).Ok);
            WaitUntil(() => emulator.CurrentGameId != null, "the game did not start on the device");
            // More records than the device sends in one answer, so the game is read in several requests.
            for (var i = 0; i < 100; i++)
                emulator.RecordEvent(DeviceEventType.ShotTrigger, (byte)TeamValue.Red, 0, 1);
            Assert.True((await _service.StopGame()).Ok);
            WaitUntil(() => emulator.CurrentGameId == null, "the game did not stop on the device");
            var stop = new CancellationTokenSource();
            // "Stop reading" is pressed while the device answers a statistic request.
            emulator.Log += x => { if (x.StartsWith(nameof(ObreFen.Server.CommandType.GetStatistic))) stop.Cancel(); };

            var read = Assert.Single(await _service.GetDeviceRawLocalGamesStatistic(new[] { device.MacAddress }, stop.Token));

            Assert.False(read.Ok);
            Assert.Equal("The statistic reading was stopped", read.Message);
        }

        public void Dispose()
        {
            foreach (var emulator in _emulators)
                emulator.Dispose();
        }
    }
}
