/*
 * Starts emulated devices of each kind on loopback and waits until the shared service's server
 * registers them. It checks that they are listed, that a parameter write reaches the device only
 * when it is writable, that a phone binds its player to a weapon, and that a game starts and stops
 * on a device with its shot statistic reported back. Register subscribes to DeviceRegistered
 * before starting an emulator, blocks for up to Timeout, and returns both the emulator and the
 * service's contract. Every emulator is kept so that Dispose stops it after the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using ObreFen.Common;
using ObreFen.DeviceEmulator;
using ObreFen.Server;
using ServerPhysicalAddressComparer = ObreFen.Common.ServerPhysicalAddressComparer;
using ObreFen.Server.Parameters;
using ObreFen.Service;
using ObreFen.Tests.Service;
using Xunit;
using static ObreFen.Tests.Service.ServiceFixture;

namespace ObreFen.Tests.Server
{
    /// <summary>
    /// Emulated devices on loopback talk to the server of the run's one ObreFenService (it holds the
    /// configured ports). Each test uses its own device addresses (02-04-...).
    /// </summary>
    [Collection("Database")]
    public class ServerDeviceTests : IDisposable
    {
        /// <summary>
        /// The longest a test blocks for a registration or for the shots to come back.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);
        /// <summary>
        /// Emulators are added before they start, so Dispose also stops one whose registration
        /// timed out.
        /// </summary>
        private readonly List<EmulatedDevice> _emulators = new List<EmulatedDevice>();

        private static ObreFenService Service => ServiceFixture.Service;

        private (EmulatedDevice Emulator, IDeviceContract Device) Register(DeviceKind kind, string macAddress, string name)
        {
            var address = PhysicalAddress.Parse(macAddress);
            var registered = new TaskCompletionSource<IDeviceContract>();
            Action<IDeviceContract> handler = device =>
            {
                // Matched with the comparer that uses the first six bytes, so registrations from
                // other tests' devices are ignored.
                if (ServerPhysicalAddressComparer.Default.Equals(device.MacAddress, address))
                    registered.TrySetResult(device);
            };
            Service.DeviceRegistered += handler;
            try
            {
                var emulator = new EmulatedDevice(kind, address, name);
                _emulators.Add(emulator);
                emulator.Start();
                // Fails after Timeout. The finally block unsubscribes the handler on both success
                // and failure.
                Assert.True(registered.Task.Wait(Timeout), $"{kind} device did not register");
                return (emulator, registered.Task.Result);
            }
            finally
            {
                Service.DeviceRegistered -= handler;
            }
        }


        [Theory]
        [InlineData(DeviceKind.Complex, "02-04-00-00-00-01", "Complex", false)]
        [InlineData(DeviceKind.Field, "02-04-00-00-00-02", "CapturePoint", false)]
        [InlineData(DeviceKind.Legacy, "02-04-00-00-00-03", "Complex", true)]
        [InlineData(DeviceKind.Mobile, "02-04-00-00-00-04", "MobilePlayer", false)]
        public void EmulatedDeviceRegistersAndIsListed(DeviceKind kind, string macAddress, string type, bool legacy)
        {
            var (emulator, device) = Register(kind, macAddress, $"Emulated {kind}");

            Assert.Contains(device, Service.GetConnectedDevices().Result);
            // A mobile device is listed under its player's name, and only the Legacy kind counts
            // as legacy, while still typed Complex.
            Assert.Equal((kind == DeviceKind.Mobile ? emulator.PlayerName : emulator.Name, type, legacy, emulator.Version), (device.DeviceName, device.Type.Name, device.IsLegacyDevice, device.Version));
            Assert.True(emulator.IsRegistered);
            if (kind == DeviceKind.Field)
            {
                // The app takes a field device's master slot by its logical type.
                WaitUntil(() => device.IsInitialized, "the field device was not initialised");
                Assert.Contains(((IPlayableDeviceContract)device).Slots, x => x.GetLogicalSlotType() == LogicalSlotType.FieldDevice);
            }
        }

        [Theory]
        [InlineData(ParametersIdentity.Parameters.StartXP, true)]
        [InlineData(ParametersIdentity.Parameters.VersionHardware, false)]
        public void ParameterWriteReachesTheDeviceWhenTheParameterIsWritable(ParametersIdentity.Parameters id, bool written)
        {
            // Each case uses its own MAC, so the two writes never meet on the same emulator.
            var (emulator, device) = Register(DeviceKind.Complex, written ? "02-04-00-00-01-01" : "02-04-00-00-01-02", "Writer");
            var parameter = (ParameterBase)((IPlayableDeviceContract)device).Master[id];
            var before = emulator.GetParameter((uint)id);
            // Takes the little-endian bytes of 250, cut to the parameter's current length: FA for
            // one byte, FA 00 for two.
            var value = BitConverter.GetBytes(250).Take(before.Length).ToArray();

            var result = Service.DeviceWriteParameters(device.MacAddress, new[] { parameter.CloneWithValue(value) }).Result;

            Assert.Equal(written, result.Ok);
            // The writable StartXP write succeeds and the device holds the new value. The
            // read-only VersionHardware write fails and the device keeps its old value.
            Assert.Equal(written ? value : before, emulator.GetParameter((uint)id));
        }

        [Fact]
        public void PhoneBindsItsPlayerToARegisteredDevice()
        {
            var (_, weapon) = Register(DeviceKind.Complex, "02-04-00-00-02-01", "Bound weapon");
            var (phone, _) = Register(DeviceKind.Mobile, "02-04-00-00-02-02", "+70000000202");

            // Binding to an address that never registered returns DeviceNotFound.
            Assert.Equal(DatagramStatus.DeviceNotFound, phone.Bind(PhysicalAddress.Parse("02-04-00-00-02-99")));
            Assert.Equal(DatagramStatus.Ok, phone.Bind(weapon.MacAddress));
            var player = ((IPlayerAssignedDevice)weapon).Player;
            // After binding, the weapon's player is marked as a mobile player, takes its phone
            // number from the phone's registration name and its nickname from the phone's
            // PlayerName.
            Assert.Equal((true, "+70000000202", phone.PlayerName), (player.AssignedToMobilePlayer, player.PlayerPhoneNumber, player.PlayerNickName));
        }

        [Fact]
        public void GameStartsAndStopsOnTheDeviceAndItsStatisticComesBack()
        {
            var (emulator, device) = Register(DeviceKind.Complex, "02-04-00-00-03-01", "Player one");
            var scenario = Service.GetLastOrDefaultScenario("en-US").Result;
            // One Red team with this device as player 1, a 10-minute game and no delay, using the
            // last or default scenario.
            var parameters = new StartGameParameters(TeamMask.Red, TimeSpan.FromMinutes(10), TimeSpan.Zero, scenario,
                new[] { new DeviceStartGameParameter(device.MacAddress, 1, TeamValue.Red, null) },
                new[] { new TeamStartGameParameter(TeamValue.Red, "Red") });
            var shots = new TaskCompletionSource<IDeviceStatisticUpdateContract>();

            var start = (GameStartResult)Service.StartGame(parameters).Result;
            start.EventHub.EventNotification += update =>
            {
                if (update.EventType == GameEventType.SHOT)
                    shots.TrySetResult(update);
            };
            WaitUntil(() => emulator.CurrentGameId == start.EventHub.GameId, "the game did not start on the device");
            // Records one trigger event with a count of 3, which must come back as ShotsCount 3
            // for player 1.
            emulator.RecordEvent(DeviceEventType.ShotTrigger, (byte)TeamValue.Red, 0, 3);

            Assert.True(shots.Task.Wait(Timeout), "the shots did not come back");
            Assert.Equal((3, 1), (shots.Task.Result.ShotsCount, shots.Task.Result.PlayerId));
            Assert.True(Service.StopGame().Result.Ok);
            // Stopping has to clear the game id on the device too, not just return Ok.
            WaitUntil(() => emulator.CurrentGameId == null, "the game did not stop on the device");
        }

        /// <summary>
        /// xUnit makes a new instance for each test and calls Dispose, so each test stops only the
        /// emulators it started.
        /// </summary>
        public void Dispose()
        {
            foreach (var emulator in _emulators)
                emulator.Dispose();
        }
    }
}
