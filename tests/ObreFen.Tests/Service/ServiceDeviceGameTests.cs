/*
 * Tests that run emulated network devices and simulated Bluetooth peripherals against the shared
 * service, then check what each emulator saw: files, parameters, server control, pause state and
 * game ids. Connect starts an emulator, keeps it for Dispose, and polls the service until it lists
 * the device. StartGame builds start parameters that put every given device on the red team in the
 * last or default scenario. The service instance is shared, so each test that subscribes to
 * DeviceRemoved or DeviceRegistered unsubscribes in finally. Each test uses its own MAC addresses,
 * so devices from other tests never match.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using ObreFen.Ble;
using ObreFen.Common;
using ObreFen.Data.Database.Enities;
using ObreFen.DeviceEmulator;
using ObreFen.Server.Parameters;
using ObreFen.Service;
using WindowsStandIn;
using Xunit;
using static ObreFen.Tests.Service.ServiceFixture;
using P = ObreFen.Common.ParametersIdentity.Parameters;

namespace ObreFen.Tests.Service
{
    /// <summary>
    /// The device and game jobs through the run's one ObreFenService with emulated devices on
    /// loopback (02-07-...), each with one mistake the code checks.
    /// </summary>
    [Collection("Database")]
    public class ServiceDeviceGameTests : IDisposable
    {
        /// <summary>
        /// No emulator is started at this address, so calls that use it exercise the service's
        /// not-found paths.
        /// </summary>
        static readonly PhysicalAddress Unknown = PhysicalAddress.Parse("02-07-FF-FF-FF-FF");
        readonly ObreFenService _service = ServiceFixture.Service;
        readonly List<EmulatedDevice> _emulators = new List<EmulatedDevice>();

        /// <summary>
        /// Records every value passed to SetProgressBarValue in order; the other members do
        /// nothing.
        /// </summary>
        private class Progress : IProgressNotifyModel
        {
            public readonly List<int> Values = new List<int>();
            public event Action ProgressBarCancelled;
            public void ShowLoadingIndicator() { }
            public void ShowLoadingIndicator(TimeSpan timeout) { }
            public void HideLoadingIndicator() { }
            public void ShowProgressBar(bool cancellable) { }
            public void SetProgressBarValue(int value) => Values.Add(value);
            public void SetProgressBarText(string value) { }
        }

        /// <summary>
        /// Starts an emulator of the given kind and waits for the service to list a device with the
        /// same address. The device must be initialized, except for Mobile devices, which are
        /// accepted as soon as they are listed. WaitUntil fails the test with the given text if
        /// this never happens.
        /// </summary>
        private (EmulatedDevice Emulator, IDeviceContract Device) Connect(string macAddress, DeviceKind kind = DeviceKind.Complex)
        {
            var emulator = new EmulatedDevice(kind, PhysicalAddress.Parse(macAddress), "Device " + macAddress);
            _emulators.Add(emulator);
            emulator.Start();
            IDeviceContract device = null;
            // The device variable is assigned inside the predicate, so the last successful match
            // is what Connect returns.
            WaitUntil(() => (device = _service.GetConnectedDevices().Result.FirstOrDefault(x => ServerPhysicalAddressComparer.Default.Equals(x.MacAddress, emulator.MacAddress) && (x.IsInitialized || kind == DeviceKind.Mobile))) != null, "the device did not connect");
            return (emulator, device);
        }


        /// <summary>
        /// Each device gets the same arguments: 1, TeamValue.Red and null.
        /// </summary>
        private async Task<GameStartResult> StartGame(params PhysicalAddress[] deviceIds)
        {
            var parameters = new StartGameParameters(TeamMask.Red, TimeSpan.FromMinutes(10), TimeSpan.Zero, await _service.GetLastOrDefaultScenario("en-US"),
                deviceIds.Select(x => new DeviceStartGameParameter(x, 1, TeamValue.Red, null)).ToArray(), new[] { new TeamStartGameParameter(TeamValue.Red, "Red") });
            // Fails unless the service reports a started game; a refusal result of another type
            // fails here.
            return Assert.IsType<GameStartResult>(await _service.StartGame(parameters));
        }

        [Fact]
        public void DevicesAreListedAndRemovedWhenTheyFallSilent()
        {
            // The events can be raised from service threads, so thread-safe bags collect them.
            var removed = new ConcurrentBag<IDeviceContract>();
            var registered = new ConcurrentBag<IDeviceContract>();
            Action<IDeviceContract> onRemoved = removed.Add, onRegistered = registered.Add;
            _service.DeviceRemoved += onRemoved;
            _service.DeviceRegistered += onRegistered;
            // A Bluetooth device advertises every 100 ms and is registered once.
            var peripheral = new SimulatedPeripheral { BluetoothAddress = 0xB1E000000070UL };
            peripheral.ServiceUuids.Add(ProtocolVersion.V11.BleServiceUuid);
            peripheral.ManufacturerData[0x0702] = new byte[] { 0, 0, 0, 0x70 };
            // Counts the registrations of this peripheral, found by its Bluetooth address.
            Func<int> bleRegistrations = () => registered.Count(x => (x as BluetoothLEDeviceDisplay)?.BluetoothAddress == peripheral.BluetoothAddress);
            BleRadio.Place(peripheral);
            try
            {
                WaitUntil(() => bleRegistrations() > 0, "the Bluetooth device was not registered");
                // Waits through several more advertisements; the count must still be 1, so
                // repeated adverts don't register again.
                Thread.Sleep(500);
                Assert.Equal(1, bleRegistrations());
                var (weapon, weaponDevice) = Connect("02-07-00-00-00-01");
                var (_, phone) = Connect("02-07-00-00-00-02", DeviceKind.Mobile);

                // The alpha list holds the weapon but not the mobile device.
                var alpha = _service.GetConnectedAlphaDevices().Result;
                Assert.Contains(weaponDevice, alpha);
                Assert.DoesNotContain(phone, alpha);

                // Disposing the emulator makes it go silent. The service then raises DeviceRemoved
                // for it, while the phone stays listed.
                weapon.Dispose();
                WaitUntil(() => removed.Contains(weaponDevice), "the silent device was not removed");
                Assert.DoesNotContain(weaponDevice, _service.GetConnectedDevices().Result);
                Assert.Contains(phone, _service.GetConnectedDevices().Result);
            }
            finally
            {
                BleRadio.Remove(peripheral);
                _service.DeviceRemoved -= onRemoved;
                _service.DeviceRegistered -= onRegistered;
            }
        }

        [Fact]
        public void RestartDropsTheDevicesThatThenRegisterAgain()
        {
            // The old device is matched by reference when it is dropped. The new one is matched by
            // address, because it arrives as a new object.
            var (_, device) = Connect("02-07-00-00-01-01");
            var removed = new TaskCompletionSource<bool>();
            var registered = new TaskCompletionSource<IDeviceContract>();
            // TrySetResult ignores later calls, so repeated events for the same device do nothing.
            Action<IDeviceContract> onRemoved = x => { if (x == device) removed.TrySetResult(true); };
            Action<IDeviceContract> onRegistered = x => { if (ServerPhysicalAddressComparer.Default.Equals(x.MacAddress, device.MacAddress)) registered.TrySetResult(x); };
            _service.DeviceRemoved += onRemoved;
            _service.DeviceRegistered += onRegistered;
            try
            {
                // Restart first drops the connected devices and then lets them register again.
                _service.Restart();

                Assert.True(removed.Task.Wait(TimeSpan.FromSeconds(5)), "the device was not dropped");
                // Registering again can take longer than being dropped, so it gets 20 seconds
                // against 5.
                Assert.True(registered.Task.Wait(TimeSpan.FromSeconds(20)), "the device did not register again");
                // The device registered again is a new object, not the dropped one.
                Assert.NotSame(device, registered.Task.Result);
            }
            finally
            {
                _service.DeviceRemoved -= onRemoved;
                _service.DeviceRegistered -= onRegistered;
            }
        }

        [Fact]
        public async Task FileIsWrittenListedExecutedAndDeleted()
        {
            var (emulator, device) = Connect("02-07-00-00-02-01");
            // Uses the device's single weapon slot; Single fails if it has none or several.
            var slot = ((IPlayableDeviceContract)device).Slots.Single(x => x.SlotType == SlotType.Weapon).SlotNumber;
            // 2500 bytes. The byte cast wraps, so the values run 0 to 255 and repeat.
            var data = Enumerable.Range(0, 2500).Select(x => (byte)x).ToArray();
            var progress = new Progress();

            // The weapon can't be found before the FindTag file is written.
            Assert.False((await _service.DeviceFindWeapon(device.MacAddress, slot)).Ok);
            Assert.True((await _service.DeviceWriteFile(device.MacAddress, data, slot, (uint)FileName.FindTag, FileDataType.Bin, progress)).Ok);

            Assert.Equal(data, emulator.Files[(slot, (uint)FileName.FindTag)]);
            // The write reports progress in steps, from 0 up to 100.
            Assert.Equal(new[] { 0, 40, 81, 100 }, progress.Values);
            var file = Assert.Single(await _service.DeviceGetSlotFiles(device.MacAddress, slot, null));
            // The listed file has the FindTag id, size 2500 and weapon type 1.
            Assert.Equal(((uint)FileName.FindTag, 2500u, (WeaponType?)1), (file.Id, file.FileSize, file.WeaponType));
            Assert.True((await _service.DeviceFindWeapon(device.MacAddress, slot)).Ok);
            Assert.True((await _service.DeviceDeleteFile(device.MacAddress, slot, (uint)FileName.FindTag)).Ok);
            // Deleting the file leaves the emulator with no files, and a second delete fails.
            Assert.Empty(emulator.Files);
            // The file is already gone, so this delete is refused.
            Assert.False((await _service.DeviceDeleteFile(device.MacAddress, slot, (uint)FileName.FindTag)).Ok);
            Assert.Equal("Device not found", (await _service.DeviceWriteFile(Unknown, data, slot, 1, FileDataType.Bin, null)).Message);
        }

        [Fact]
        public async Task ServerControlPauseAndResetReachTheDevice()
        {
            var (emulator, device) = Connect("02-07-00-00-03-01");
            var requests = new ConcurrentQueue<string>();
            emulator.Log += requests.Enqueue;

            // A list that includes an unknown address still succeeds for the known device.
            Assert.True((await _service.DeviceSetServerControl(new[] { Unknown, device.MacAddress }, true)).Ok);
            Assert.True(emulator.IsUnderServerControl);
            Assert.True((await _service.DeviceSetServerControl(device.MacAddress, false)).Ok);
            Assert.False(emulator.IsUnderServerControl);
            // The single-address overload fails for an unknown address, with a different message
            // from DeviceReset's.
            Assert.Equal("Operation couldn't be processed", (await _service.DeviceSetServerControl(Unknown, true)).Message);

            // Pausing a list with an unknown address still pauses the known device.
            Assert.True((await _service.DevicePause(new[] { device.MacAddress, Unknown })).Ok);
            Assert.True(emulator.IsPaused);
            Assert.True((await _service.DeviceResume(new[] { device.MacAddress })).Ok);
            Assert.False(emulator.IsPaused);

            // The reset reaches the emulator as a request whose log entry contains "Restart".
            Assert.True((await _service.DeviceReset(device.MacAddress, 1)).Ok);
            Assert.Contains(requests, x => x.Contains("Restart"));
            Assert.Equal("Device not found", (await _service.DeviceReset(Unknown, 1)).Message);
        }

        /// <summary>
        /// Complex and Field devices keep the player id and team under different parameter codes,
        /// so each case names the codes to read back.
        /// </summary>
        [Theory]
        [InlineData("02-07-00-00-04-01", DeviceKind.Complex, P.PlayerId, P.TeamColor)]
        [InlineData("02-07-00-00-04-02", DeviceKind.Field, P.DevicePlayerId, P.GamePlayerTeam)]
        public async Task GamePresetIsWrittenUnderServerControl(string macAddress, DeviceKind kind, P playerId, P team)
        {
            var (emulator, device) = Connect(macAddress, kind);
            var master = ((IPlayableDeviceContract)device).Master;
            // A Field device gets GameType set to 0. A Complex device gets StartXP as the ushort
            // 150 in BitConverter byte order.
            var preset = kind == DeviceKind.Field
                ? ((ParameterBase)master[P.GameType]).CloneWithValue(new byte[] { 0 })
                : ((ParameterBase)master[P.StartXP]).CloneWithValue(BitConverter.GetBytes((ushort)150));

            Assert.True((await _service.SetDeviceGamePreset(device.MacAddress, 7, TeamValue.Blue, new IParameterContractBase[] { preset }, true)).Ok);
            // The player id is read back as a ushort and the team as one byte, checked together
            // with server control.
            Assert.Equal((true, (ushort)7, (byte)TeamValue.Blue), (emulator.IsUnderServerControl, BitConverter.ToUInt16(emulator.GetParameter((uint)playerId), 0), emulator.GetParameter((uint)team)[0]));
            Assert.Equal(preset.ToBytes(), emulator.GetParameter((uint)preset.ParameterType));

            // The overload with a name also renames the device, here with server control false.
            Assert.True((await _service.SetDeviceGamePreset(device.MacAddress, 8, "Sniper", TeamValue.Green, new IParameterContractBase[] { preset }, false)).Ok);
            Assert.Equal(("Sniper", (ushort)8), (device.DeviceName, BitConverter.ToUInt16(emulator.GetParameter((uint)playerId), 0)));
            Assert.Equal("Device not found", (await _service.SetDeviceGamePreset(Unknown, 1, TeamValue.Red, new IParameterContractBase[0], false)).Message);
        }

        [Fact]
        public async Task GameTakesAddedAndReplacedDevicesUntilItStops()
        {
            var (first, a) = Connect("02-07-00-00-05-01");
            var (second, b) = Connect("02-07-00-00-05-02");
            var (third, c) = Connect("02-07-00-00-05-03");
            // Before any game starts, adding devices is refused with "Game is finished".
            Assert.Equal("Game is finished", (await _service.AddDeviceToGame(new[] { b.MacAddress })).Message);
            var gamesBefore = (await _service.GetCurrentGameSessionInfo()).GamesCount;

            var start = await StartGame(a.MacAddress);
            try
            {
                var gameId = start.EventHub.GameId;
                Assert.Equal((await _service.GetCurrentGameSessionInfo()).GameSessionId, start.Session.Id);
                // A second start while the game runs is refused, whatever its parameters.
                Assert.Equal("Game is in process", (await _service.StartGame(new StartGameParameters(TeamMask.Red, TimeSpan.FromMinutes(1), TimeSpan.Zero, null, new DeviceStartGameParameter[0], new TeamStartGameParameter[0]))).Message);

                Assert.True((await _service.AddDeviceToGame(new[] { b.MacAddress })).Ok);
                // Both the starting device and the added one must carry the game's id.
                WaitUntil(() => first.CurrentGameId == gameId && second.CurrentGameId == gameId, "the devices did not start the game");
                Assert.Equal("Device not found", (await _service.ReplaceDevice(a.MacAddress, Unknown)).Message);
                // Replacing moves the game from the first device to the third: the first ends with
                // no game id.
                Assert.True((await _service.ReplaceDevice(a.MacAddress, c.MacAddress)).Ok);
                Assert.Equal((null, gameId), (first.CurrentGameId, third.CurrentGameId));
            }
            finally
            {
                // Stopping in finally keeps a failed assertion from leaving a game running for the
                // next test. The stop result lists only the two devices still in the game.
                var stop = Assert.IsType<GameStopResult>(await _service.StopGame());
                Assert.Equal(new[] { b, c }.OrderBy(x => x.MacAddress.ToString()), stop.DevicesInGame.OrderBy(x => x.MacAddress.ToString()));
            }
            // The stop reaches the devices only after StopGame returns, so the test waits for it.
            WaitUntil(() => second.CurrentGameId == null && third.CurrentGameId == null, "the game did not stop on the devices");
            Assert.True((await _service.StopReadGameStatistic()).Ok);
            // The session counts exactly one more game than before this test's game.
            Assert.Equal(gamesBefore + 1, (await _service.GetCurrentGameSessionInfo()).GamesCount);
        }

        [Fact]
        public async Task FinishedSessionKeepsItsFiscalDataAndTheNextGameOpensAnother()
        {
            var (_, device) = Connect("02-07-00-00-06-01");
            // Stopping the game leaves its session open as the current session.
            var session = (await StartGame(device.MacAddress)).Session;
            Assert.True((await _service.StopGame()).Ok);
            // The session is still the current one after StopGame.
            Assert.Equal(session.Id, (await _service.GetCurrentGameSessionStatistic()).Id);
            var fiscal = new FiscalStatisticDataContract(new FiscalStatisticData { Cost = 500, ClientName = "Birthday", PlayersCount = 1, GamesCount = 1 });

            // Finishing the session with fiscal data closes it, so the next game opens a new
            // session.
            Assert.True((await _service.FinishCurrentGameSession(fiscal)).Ok);

            var info = await _service.GetCurrentGameSessionInfo();
            Assert.False(info.GameSessionStarted);
            var stored = await _service.GetFiscalStatisticForSession(session.Id);
            // The stored fiscal row has the cost, client name and session start date given.
            Assert.Equal((500m, "Birthday", info.GameSessionStartTime.Date), (stored.Cost, stored.ClientName, stored.SessionStartDate));
            // The next game gets a different session.
            var next = (await StartGame(device.MacAddress)).Session;
            Assert.True((await _service.StopGame()).Ok);
            Assert.NotEqual(session.Id, next.Id);
        }

        [Fact]
        public async Task NextSessionStartsWithoutThePreviousSessionsPlayers()
        {
            var (_, device) = Connect("02-07-00-00-09-01");
            await StartGame(device.MacAddress);
            Assert.True((await _service.StopGame()).Ok);
            // Finishing the session with null fiscal data still succeeds.
            Assert.True((await _service.FinishCurrentGameSession(null)).Ok);

            await StartGame(device.MacAddress);
            try
            {
                // The new session counts no players, even though the same device played in the
                // previous one.
                Assert.Equal(0, (await _service.GetCurrentGameSessionInfo()).PlayersCount);
            }
            finally
            {
                Assert.True((await _service.StopGame()).Ok);
            }
        }

        [Fact]
        public async Task LocalGamesAreBuiltIntoTheDatabaseAndCleared()
        {
            var (emulator, device) = Connect("02-07-00-00-07-01");
            await StartGame(device.MacAddress);
            WaitUntil(() => emulator.CurrentGameId != null, "the game did not start on the device");
            // Records shot events on the device; the last argument shows up as ShotsCount 4 in the
            // stored statistic.
            emulator.RecordEvent(DeviceEventType.ShotTrigger, (byte)TeamValue.Red, 0, 4);
            Assert.True((await _service.StopGame()).Ok);
            WaitUntil(() => emulator.CurrentGameId == null, "the game did not stop on the device");
            // The points as the offline statistic screen names them.
            var points = new Dictionary<GameEventType, int> { [GameEventType.TargetHit] = -1, [GameEventType.HitTarget] = 10, [GameEventType.Penalty] = 1, [GameEventType.PenaltyForTarget] = -5, [GameEventType.TargetRevived] = 0 };

            // Builds an offline game in the database from the device's records, keyed by
            // GameEventType. An unknown address in the list doesn't stop the build.
            var built = await _service.GetDeviceLocalGamesStatistic(new[] { device.MacAddress, Unknown }, points);

            var stored = await _service.GetGameStatistic(built.GameId);
            // The stored game is offline, its FragPoints equals the HitTarget entry, 10, and the
            // device's shots count is 4.
            Assert.Equal((true, 10, 4), (stored.IsOffline, stored.FragPoints, (int)stored.TeamsStatistic.Single().DevicesStatistic.Single().ShotsCount));
            // Once the game is built, the raw read returns nothing for either address.
            Assert.Empty(await _service.GetDeviceRawLocalGamesStatistic(new[] { device.MacAddress, Unknown }));
            Assert.True((await _service.CleanDeviceStatistic(device.MacAddress)).Ok);
            // After cleaning, the raw read returns one entry for the device with no games.
            Assert.Empty(Assert.Single(await _service.GetDeviceRawLocalGamesStatistic(new[] { device.MacAddress })).GamesStatistic);
            Assert.Equal("Device not found", (await _service.CleanDeviceStatistic(Unknown)).Message);
        }

        [Fact]
        public void BluetoothDevicesFoundBeforeAreListedOnce()
        {
            var registered = new ConcurrentBag<IDeviceContract>();
            Action<IDeviceContract> onRegistered = registered.Add;
            _service.DeviceRegistered += onRegistered;
            // Advertise the V11 service; manufacturer data 00 00 00 <id> of company 0x0702 is MAC 02-07-00-00-00-<id>.
            var peripherals = new byte[] { 0x71, 0x72 }.Select(id => new SimulatedPeripheral { BluetoothAddress = 0xB1E000000000UL + id }).ToArray();
            foreach (var peripheral in peripherals)
            {
                peripheral.ServiceUuids.Add(ProtocolVersion.V11.BleServiceUuid);
                // The cast keeps the low byte of the Bluetooth address, 0x71 or 0x72, as the id in
                // the manufacturer data.
                peripheral.ManufacturerData[0x0702] = new byte[] { 0, 0, 0, (byte)peripheral.BluetoothAddress };
            }
            // A V1.0 advert carries no address: found before the others, it is neither listed nor announced.
            var noAddress = new SimulatedPeripheral { BluetoothAddress = 0xB1E000000073UL };
            noAddress.ServiceUuids.Add(ProtocolVersion.V10.BleServiceUuid);
            Func<string, IDeviceContract[]> listed = mac => _service.GetConnectedDevices().Result.Where(x => ServerPhysicalAddressComparer.Default.Equals(x.MacAddress, PhysicalAddress.Parse(mac))).ToArray();
            try
            {
                // A network device is connected at the address the 0x72 peripheral will also
                // advertise.
                var (_, weapon) = Connect("02-07-00-00-00-72");
                // The advert without an address is placed first, before the peripherals with one.
                BleRadio.Place(noAddress);
                foreach (var peripheral in peripherals)
                    BleRadio.Place(peripheral);
                WaitUntil(() => registered.OfType<BluetoothLEDeviceDisplay>().Count(x => peripherals.Any(p => p.BluetoothAddress == x.BluetoothAddress)) == 2,
                    "the Bluetooth devices were not found");

                // The 0x71 peripheral has no network device at its address, so it is listed as a
                // Bluetooth device.
                Assert.Equal(DeviceConnectionType.Bluetooth, Assert.Single(listed("02-07-00-00-00-71")).ConnectionType);
                // The weapon that also advertises over Bluetooth is listed once, as the network device.
                Assert.Same(weapon, Assert.Single(listed("02-07-00-00-00-72")));
                // No listed device is left without an address.
                Assert.DoesNotContain(_service.GetConnectedDevices().Result, x => x.MacAddress == null);
                // The V1.0 peripheral is never announced through DeviceRegistered.
                Assert.DoesNotContain(registered.OfType<BluetoothLEDeviceDisplay>(), x => x.BluetoothAddress == noAddress.BluetoothAddress);
            }
            finally
            {
                BleRadio.Remove(noAddress);
                foreach (var peripheral in peripherals)
                    BleRadio.Remove(peripheral);
                _service.DeviceRegistered -= onRegistered;
            }
        }

        [Fact]
        public async Task StoppingAnOfflineStatisticReadStopsTheDeviceRead()
        {
            var (emulator, device) = Connect("02-07-00-00-08-01");
            // The game must start so the device has records to send once it stops.
            Assert.True((await StartGame(device.MacAddress)).Ok);
            WaitUntil(() => emulator.CurrentGameId != null, "the game did not start on the device");
            // More records than the device sends in one answer, so the game is read in several requests.
            for (var i = 0; i < 100; i++)
                emulator.RecordEvent(DeviceEventType.ShotTrigger, (byte)TeamValue.Red, 0, 1);
            Assert.True((await _service.StopGame()).Ok);
            WaitUntil(() => emulator.CurrentGameId == null, "the game did not stop on the device");
            // Cancelled from the emulator's log handler, so the read stops partway through.
            var stop = new CancellationTokenSource();
            // "Stop reading" is pressed while the device answers a statistic request.
            emulator.Log += x => { if (x.StartsWith(nameof(ObreFen.Server.CommandType.GetStatistic))) stop.Cancel(); };

            // Single: there is one result for the one device asked for.
            var read = Assert.Single(await _service.GetDeviceRawLocalGamesStatistic(new[] { device.MacAddress }, stop.Token));

            Assert.False(read.Ok);
            Assert.Equal("The statistic reading was stopped", read.Message);
        }

        /// <summary>
        /// Disposes every emulator started by Connect in this test.
        /// </summary>
        public void Dispose()
        {
            foreach (var emulator in _emulators)
                emulator.Dispose();
        }
    }
}
