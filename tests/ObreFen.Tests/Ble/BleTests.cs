/*
 * Drives BLE discovery and Wi-Fi provisioning against simulated peripherals placed on the
 * in-process BleRadio. Peripheral builds a device that advertises the V11 service, with or without
 * the Wi-Fi GATT service. Register places it and blocks until the shared ObreFenService reports
 * that MAC as registered, so the service can then address it by MAC. The tests check the
 * peripheral's recorded GATT writes, in order, and the progress calls captured by
 * ProgressRecorder. Each test removes its peripheral from the radio at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObreFen.Ble;
using ObreFen.Common;
using ObreFen.Service;
using ObreFen.Tests.Service;
using WindowsStandIn;
using Xunit;

namespace ObreFen.Tests.Ble
{
    /// <summary>
    /// Shares the Database collection because ServiceFixture.Service is used, so these tests never
    /// run alongside the other database tests.
    /// </summary>
    [Collection("Database")]
    public class BleTests
    {
        /// <summary>
        /// Turns every progress call into one string: "Show" for either loading overload, then
        /// "Hide", "Bar", "N%" for a value, or the bar text as given. ProgressBarCancelled is never
        /// raised, so cancelling is not exercised.
        /// </summary>
        private class ProgressRecorder : IProgressNotifyModel
        {
            public readonly List<string> Calls = new List<string>();
            public event Action ProgressBarCancelled;
            public void ShowLoadingIndicator() => Calls.Add("Show");
            public void ShowLoadingIndicator(TimeSpan timeout) => Calls.Add("Show");
            public void HideLoadingIndicator() => Calls.Add("Hide");
            public void ShowProgressBar(bool cancellable) => Calls.Add("Bar");
            public void SetProgressBarValue(int value) => Calls.Add($"{value}%");
            public void SetProgressBarText(string value) => Calls.Add(value);
        }

        // Advertises the V11 service; its manufacturer data (company 0x1B0A, then 2C 3D 4E id) is MAC 0A1B2C3D4E<id>.
        private static SimulatedPeripheral Peripheral(byte id, bool withWifiService = true)
        {
            var service = ProtocolVersion.V11.BleServiceUuid;
            // The low byte of BluetoothAddress is the id (0x60 gives 0xB1E000000060), and Mac
            // takes that byte back as the last MAC byte.
            var peripheral = new SimulatedPeripheral { BluetoothAddress = 0xB1E000000000UL + id, LocalName = $"Obrefen {id}" };
            peripheral.ServiceUuids.Add(service);
            peripheral.ManufacturerData[0x1B0A] = new byte[] { 0x2C, 0x3D, 0x4E, id };
            if (withWifiService)
            {
                // All three characteristics sit under the advertised service UUID. With
                // withWifiService false the device still advertises, but it has no GATT service at
                // all.
                peripheral.AddService(service, Characteristic(BluetoothLEDeviceDisplay.WIFI_SSID_CHARACTERISTIC_ID),
                    Characteristic(BluetoothLEDeviceDisplay.WIFI_KEY_CHARACTERISTIC_ID), Characteristic(BluetoothLEDeviceDisplay.WIFI_ENABLE_CHARACTERISTIC_ID));
            }

            return peripheral;
        }

        /// <summary>
        /// Guid.ToString() gives the 36-character form, and its first 28 characters run through the
        /// fourth group. The id therefore has to be exactly the 8 hex digits of the last group, and
        /// the write check at 106 strips the same 28 characters to get it back.
        /// </summary>
        private static Guid Characteristic(string id) => new Guid(ProtocolVersion.V11.BleServiceUuid.ToString().Substring(0, 28) + id);

        private static PhysicalAddress Mac(SimulatedPeripheral peripheral) => new PhysicalAddress(new byte[] { 0x0A, 0x1B, 0x2C, 0x3D, 0x4E, (byte)peripheral.BluetoothAddress });

        // Places the peripheral and waits until the service's server has registered it.
        private static async Task Register(ObreFenService service, SimulatedPeripheral peripheral)
        {
            // RunContinuationsAsynchronously keeps the awaiting test from resuming inline on the
            // thread that raises DeviceRegistered.
            var registered = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // Registrations of other devices on the shared service are ignored by comparing
            // against this peripheral's MAC.
            Action<IDeviceContract> handler = d => { if (Mac(peripheral).Equals(d.MacAddress)) registered.TrySetResult(); };
            // The handler is subscribed before the peripheral is placed, so an immediate
            // registration cannot be missed.
            service.DeviceRegistered += handler;
            BleRadio.Place(peripheral);
            // WaitAsync throws TimeoutException if the device has not registered within 5 seconds.
            await registered.Task.WaitAsync(TimeSpan.FromSeconds(5));
            service.DeviceRegistered -= handler;
        }

        [Fact]
        public async Task ControllerFindsAdvertisingDeviceAndLosesItAfterAdvertsStop()
        {
            var peripheral = Peripheral(0x5F);
            var found = new TaskCompletionSource<BluetoothLEDeviceDisplay>(TaskCreationOptions.RunContinuationsAsynchronously);
            var lost = new TaskCompletionSource<BluetoothLEDeviceDisplay>(TaskCreationOptions.RunContinuationsAsynchronously);
            var cancellation = new CancellationTokenSource();
            using (var controller = new BleController(LogManager.ServerLog, cancellation))
            {
                // A found device is matched by local name and a lost device by Bluetooth address,
                // so other devices on the radio cannot complete either task.
                controller.OnBleDeviceFound += d => { if (d.DeviceName == peripheral.LocalName) found.TrySetResult(d); };
                controller.OnBleDeviceLost += d => { if (d.BluetoothAddress == peripheral.BluetoothAddress) lost.TrySetResult(d); };
                BleRadio.Place(peripheral);
                // The peripheral is already on the radio when the search starts, so its adverts
                // can be seen from the first scan.
                controller.StartSearch();

                var device = await found.Task.WaitAsync(TimeSpan.FromSeconds(5));
                Assert.Equal(Mac(peripheral), device.MacAddress);
                Assert.Equal(ProtocolVersion.V11, device.Version);

                peripheral.Advertising = false;
                await Task.Delay(500);
                // as if the code's disconnection period had passed since the last advert
                var period = (int)typeof(BleController).GetField("DISCONNECTION_PERIOD", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
                // Back-dating the last advert by exactly one period makes the controller treat the
                // device as lost without the test waiting out the real period.
                typeof(BluetoothLEDeviceDisplay).GetProperty(nameof(device.LastAdvertisementTime)).SetValue(device, DateTime.Now.AddMilliseconds(-period));
                // Assert.Same requires the lost event to carry the very display object that the
                // found event gave.
                Assert.Same(device, await lost.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            }

            cancellation.Cancel();
            BleRadio.Remove(peripheral);
        }

        [Fact]
        public async Task WifiSettingsAreWrittenToTheDevice()
        {
            var service = ServiceFixture.Service;
            var peripheral = Peripheral(0x60);
            await Register(service, peripheral);
            var progress = new ProgressRecorder();

            // The device must already be registered with the service by MAC before the write is
            // attempted.
            var result = await service.DeviceWriteWifiSettings(Mac(peripheral), "Arena Wi-Fi", "pa55word", progress);

            Assert.True(result.Ok, result.Message);
            // Each write is shown as its characteristic's last 8 hex digits, then "=", then the
            // value in hex. The expected order is: 00 to one characteristic, the UTF-8 SSID, the
            // UTF-8 key, and finally 01 to the first characteristic again.
            Assert.Equal(new[]
            {
                "00000001=00",
                "04010002=" + Convert.ToHexString(Encoding.UTF8.GetBytes("Arena Wi-Fi")),
                "04010003=" + Convert.ToHexString(Encoding.UTF8.GetBytes("pa55word")),
                "00000001=01"
            }, peripheral.Writes.Select(w => $"{w.Key.ToString().Substring(28)}={Convert.ToHexString(w.Value)}"));
            // Only the loading indicator is expected, shown once and hidden once, with no progress
            // bar or percentages.
            Assert.Equal(new[] { "Show", "Hide" }, progress.Calls);
            BleRadio.Remove(peripheral);
        }

        /// <summary>
        /// When found is false, id 0x62 is never placed, so the service has no device for that MAC.
        /// When found is true, id 0x61 registers but carries no GATT service. Separate ids keep the
        /// two cases from sharing a registration.
        /// </summary>
        [Theory]
        [InlineData(false, "Device not found")]
        [InlineData(true, "Unable to reach BLE service")] // found, but without the ObreFen GATT service
        public async Task WifiSettingsAreRefused(bool found, string message)
        {
            var service = ServiceFixture.Service;
            var peripheral = Peripheral(found ? (byte)0x61 : (byte)0x62, withWifiService: false);
            if (found)
            {
                await Register(service, peripheral);
            }

            var result = await service.DeviceWriteWifiSettings(Mac(peripheral), "Arena Wi-Fi", "pa55word", new ProgressRecorder());

            Assert.False(result.Ok);
            Assert.Equal(message, result.Message);
            // A refusal must happen before any characteristic is written.
            Assert.Empty(peripheral.Writes);
            BleRadio.Remove(peripheral);
        }

        [Fact]
        public async Task WifiSettingsAreRefusedWithoutTheEnableCharacteristic()
        {
            var service = ServiceFixture.Service;
            var peripheral = Peripheral(0x63, withWifiService: false);
            // Only the SSID and key characteristics are added here, so the enable characteristic
            // is the only one missing.
            peripheral.AddService(ProtocolVersion.V11.BleServiceUuid, Characteristic(BluetoothLEDeviceDisplay.WIFI_SSID_CHARACTERISTIC_ID), Characteristic(BluetoothLEDeviceDisplay.WIFI_KEY_CHARACTERISTIC_ID));
            await Register(service, peripheral);

            var result = await service.DeviceWriteWifiSettings(Mac(peripheral), "Arena Wi-Fi", "pa55word", new ProgressRecorder());

            // The refusal message is the localized ErrorSaveBle text, and the next line requires
            // that not even the SSID or key was written.
            Assert.Equal((false, LocalizationHelper.GetMessageByKey("ErrorSaveBle")), (result.Ok, result.Message));
            Assert.Empty(peripheral.Writes);
            BleRadio.Remove(peripheral);
        }
    }
}
