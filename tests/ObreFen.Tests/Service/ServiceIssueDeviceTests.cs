using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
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
    /// Device jobs through the run's one ObreFenService: the device list with Bluetooth devices.
    /// Emulated devices and simulated peripherals use 02-17-...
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

        public void Dispose()
        {
            foreach (var emulator in _emulators)
                emulator.Dispose();
        }
    }
}
