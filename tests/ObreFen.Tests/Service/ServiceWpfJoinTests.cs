/*
 * Runs the service jobs the WPF app uses against the single shared ObreFenService, with each Fact
 * or Theory checking one success path and then at least one failure message. Device tests go
 * through Connect, which starts an EmulatedDevice on loopback and polls the service until it
 * reports that MAC address as connected and initialized. The emulator is then read directly to see
 * what the service wrote, such as file bytes or parameter values. The statistics test writes rows
 * through the data layer instead, and Dispose stops every emulator the test started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using ObreFen.Common;
using ObreFen.Common.Interfaces;
using ObreFen.Data;
using ObreFen.Data.Database.Enities;
using ObreFen.DeviceEmulator;
using ObreFen.Service;
using Xunit;
using static ObreFen.Tests.Service.ServiceFixture;

namespace ObreFen.Tests.Service
{
    /// <summary>
    /// The service jobs the WPF app calls beyond the first interface: scenario freshness and sound
    /// shuffle, history clean-up, offline statistics from devices, device files and bonuses, venue
    /// sounds; each with one mistake the code checks. Devices are emulated on loopback (02-05-...).
    /// </summary>
    [Collection("Database")]
    public class ServiceWpfJoinTests : IDisposable
    {
        /// <summary>
        /// All tests share the one lazily built service from ServiceFixture, so its database and
        /// open ports carry over between tests. The "Database" collection keeps these tests from
        /// running in parallel with the others in that collection.
        /// </summary>
        readonly ObreFenService _service = ServiceFixture.Service;
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so the list holds only that
        /// test's emulators, and _emulators[0] is the device from its first Connect call.
        /// </summary>
        readonly List<EmulatedDevice> _emulators = new List<EmulatedDevice>();

        /// <summary>
        /// Minimal sound file that is always in the Weapon group, with no weapon or language type,
        /// and a size that is the length of FileData.
        /// </summary>
        private class SoundFile : ISoundFileData
        {
            public uint Id { get; set; }
            public SoundFileGroupType GroupType => SoundFileGroupType.Weapon;
            public WeaponType? WeaponType => null;
            public LanguageType? LanguageType => null;
            public uint LocalFileSize => (uint)FileData.Length;
            public byte[] FileData { get; set; }
        }

        /// <summary>
        /// Minimal edit model for one environment sound; HasChanges is always true, so the service
        /// sees every instance as changed.
        /// </summary>
        private class SoundEdit : IEnvironmentSoundEditViewModel
        {
            public int? Id { get; set; }
            public int? ScenarioId { get; set; }
            public bool HasChanges => true;
            public string FilePath { get; set; }
            public bool IsOn { get; set; }
            public int Order { get; set; }
            public bool IsBackSound { get; set; }
            public int ConditionTimeValueSeconds { get; set; }
        }

        private IPlayableDeviceContract Connect(string macAddress)
        {
            var emulator = new EmulatedDevice(DeviceKind.Complex, PhysicalAddress.Parse(macAddress), "Weapon " + macAddress);
            _emulators.Add(emulator);
            emulator.Start();
            IPlayableDeviceContract device = null;
            // Polls every 50 ms for up to 20 s and assigns the matching device inside the lambda,
            // so the value returned is the one from the successful check. A device counts only
            // when the server comparer matches its MAC and it is initialized, so calls made on it
            // right away see a ready device.
            WaitUntil(() => (device = _service.GetConnectedAlphaDevices().Result.FirstOrDefault(x => ServerPhysicalAddressComparer.Default.Equals(x.MacAddress, emulator.MacAddress) && x.IsInitialized)) != null, "the device did not connect");
            return device;
        }


        [Fact]
        public async Task ScenarioChangeIsSeenAndShuffleSaved()
        {
            var copy = await _service.ScenarioCopy((await _service.GetSystemScenarios("en-US"))[0]);
            Assert.False(await _service.CheckScenarioUpdated(copy.Id, copy.UpdatedAt));
            // Gives the clock time to move past copy.UpdatedAt, so the save below can leave a
            // later timestamp that CheckScenarioUpdated detects.
            await Task.Delay(5);

            Assert.True((await _service.SaveScenarioShuffleSettings(new Dictionary<int, bool> { [copy.Id] = !copy.ShuffleSounds })).Ok);

            Assert.True(await _service.CheckScenarioUpdated(copy.Id, copy.UpdatedAt));
            Assert.NotEqual(copy.ShuffleSounds, (await _service.GetScenario(copy.Id, "en-US")).ShuffleSounds);
            // An unknown id such as int.MaxValue makes the whole save fail with a message naming
            // that id.
            Assert.Equal($"Scenario {int.MaxValue} not found", (await _service.SaveScenarioShuffleSettings(new Dictionary<int, bool> { [int.MaxValue] = true })).Message);
            await _service.ScenarioDelete(copy.Id);
        }

        [Fact]
        public async Task SessionIsDeletedWithItsGamesAndHistoryCleared()
        {
            // Two sessions with one game each are inserted straight through the data layer.
            // Deleting session 0 must take only game 0 with it, and ClearGameStatistic must then
            // remove the rest, including session 1.
            var sessions = Enumerable.Range(0, 2).Select(x => new GameSessionStatisticData { SessionStartTime = DateTime.UtcNow }).ToList();
            sessions.ForEach(x => x.Insert());
            var games = sessions.Select(x => new GameStatisticData { GameSession = x, GameId = Guid.NewGuid(), GameStartTime = DateTime.UtcNow, TeamsColors = new string[0] }).ToList();
            games.ForEach(x => x.Insert());

            Assert.True((await _service.DeleteGameSession(sessions[0].Id)).Ok);
            Assert.Null(await _service.GetGameStatistic(games[0].GameId));
            Assert.NotNull(await _service.GetGameStatistic(games[1].GameId));
            // A second delete of the same session fails because the first one already removed it.
            Assert.Equal("Unable to find the game session", (await _service.DeleteGameSession(sessions[0].Id)).Message);

            Assert.True((await _service.ClearGameStatistic()).Ok);
            Assert.Equal(0, DbManager.Instance.GameStatistics.Count());
            Assert.Null(DbManager.Instance.GameSessionStatistics.GetById(sessions[1].Id));
        }

        [Fact]
        public async Task OfflineStatisticIsBuiltFromTheGamesReadFromADevice()
        {
            var device = Connect("02-05-00-00-00-01");
            var emulator = _emulators[0];
            // A ten-minute red-team game with the last scenario and one device as player 1, which
            // is enough to give the emulator a game id.
            var parameters = new StartGameParameters(TeamMask.Red, TimeSpan.FromMinutes(10), TimeSpan.Zero, await _service.GetLastOrDefaultScenario("en-US"),
                new[] { new DeviceStartGameParameter(device.MacAddress, 1, TeamValue.Red, null) }, new[] { new TeamStartGameParameter(TeamValue.Red, "Red") });
            Assert.True((await _service.StartGame(parameters)).Ok);
            WaitUntil(() => emulator.CurrentGameId != null, "the game did not start on the device");
            // Records a trigger event carrying the count 3, which must come back below as
            // ShotsCount 3 for the single team and device.
            emulator.RecordEvent(DeviceEventType.ShotTrigger, (byte)TeamValue.Red, 0, 3);
            Assert.True((await _service.StopGame()).Ok);
            WaitUntil(() => emulator.CurrentGameId == null, "the game did not stop on the device");
            var read = await _service.GetDeviceRawLocalGamesStatistic(new[] { device.MacAddress });
            // Points per event type; the empty table passed at the end of the test must make the
            // build fail.
            var points = new Dictionary<GameEventType, int> { [GameEventType.PlayerDied] = -1, [GameEventType.DeviceHit] = 10, [GameEventType.DeviceShoted] = 1, [GameEventType.TeammateHit] = -5, [GameEventType.PlayerRevived] = 0 };

            var built = await _service.BuildOfflineGamesStatistic(read, points);

            // On success the built statistic comes wrapped as the Content of an ObjectResult.
            var game = (IGameStatisticDataContract)((ObjectResult)built).Content;
            Assert.Equal(3, game.TeamsStatistic.Single().DevicesStatistic.Single().ShotsCount);
            Assert.Equal("No device statistic has been read", (await _service.BuildOfflineGamesStatistic(new LocalGameStatisticResult[0], points)).Message);
            Assert.False((await _service.BuildOfflineGamesStatistic(read, new Dictionary<GameEventType, int>())).Ok);
        }

        [Fact]
        public async Task SoundFilesReachTheWeaponSlotOfADevice()
        {
            var device = Connect("02-05-00-00-00-02");
            // The weapon slot is the device's only ClientSlot; Single throws if there is none or
            // more than one.
            var weaponSlot = device.Slots.Single(x => x.SlotType == ParametersIdentity.SlotContainerType.ClientSlot).SlotNumber;
            // Data of 3000 bytes where the byte cast wraps each index, so index 300 becomes 44.
            // This pattern lets the comparison below catch shifted or truncated chunks.
            var sound = new SoundFile { Id = 0x10001, FileData = Enumerable.Range(0, 3000).Select(x => (byte)x).ToArray() };

            Assert.True((await _service.DeviceCheckFileCompatibility(device.MacAddress, new byte[] { 1, 2 }, 3, weaponSlot, 1, FileDataType.Bin)).Ok);
            Assert.True((await _service.DeviceWriteSoundFiles(device.MacAddress, weaponSlot, new ISoundFileData[] { sound }, null)).Ok);

            // The emulator stores written files by (slot, file id), and the stored bytes must
            // equal the source exactly.
            Assert.Equal(sound.FileData, _emulators[0].Files[(weaponSlot, sound.Id)]);
            // Slot 99 is not connected on this device, so the check stops with a message.
            Assert.Equal("The device has no such slot connected", (await _service.DeviceCheckFileCompatibility(device.MacAddress, new byte[] { 1 }, 1, 99, 1, FileDataType.Bin)).Message);
            // An array holding only null counts as having no files to write.
            Assert.Equal("No sound files to write", (await _service.DeviceWriteSoundFiles(device.MacAddress, weaponSlot, new ISoundFileData[] { null }, null)).Message);
        }

        [Theory]
        [InlineData("02-05-00-00-00-03", true)]
        [InlineData("02-05-00-00-00-04", false)]
        public async Task WeaponTypeAndBonusesNeedTheirParameters(string macAddress, bool onWeaponSlot)
        {
            var device = Connect(macAddress);
            // The same call runs on the weapon slot in one case and on the master slot in the
            // other.
            var slot = onWeaponSlot ? device.Slots.Single(x => x.SlotType == ParametersIdentity.SlotContainerType.ClientSlot) : device.Master;

            var result = await _service.DeviceApplyWeaponType(device.MacAddress, slot.SlotNumber, WeaponType.Pistol, new ISoundFileData[] { null }, null);

            // On the weapon slot the call must succeed; on the master slot it must fail with this
            // message.
            Assert.Equal(onWeaponSlot ? null : "The slot has no weapon type", result.Ok ? null : result.Message);
            // The first byte of the WeaponType parameter becomes Pistol only on success; otherwise
            // it stays at the emulator's 1.
            Assert.Equal(onWeaponSlot ? (byte)WeaponType.Pistol : (byte)1, _emulators[0].GetParameter((uint)ParametersIdentity.Parameters.WeaponType)[0]);
            // Neither device variant offers network bonuses, so both cases expect the same
            // message.
            Assert.Equal("The device has no network bonuses", (await _service.GetNetworkBonusParameters(device.MacAddress)).Message);
        }

        [Fact]
        public async Task VenueSoundSettingsAreSavedAndRead()
        {
            Assert.True((await _service.SaveGeneralSoundSettings(80, 30, true, false, true, "speakers")).Ok);
            var general = await _service.GetGeneralSoundSettings();
            // The values come back as decimals, and the event-sound flag reads as false.
            Assert.Equal((80m, 30m, false, "speakers"), (general.VolumeGeneral, general.VolumeBackOnEvent, general.EventSoudsOn, general.OutputDeviceId));

            var background = new SoundEdit { ScenarioId = 7, FilePath = "/sounds/Environment/7_1_rain.mp3", IsOn = true, Order = 1, IsBackSound = true };
            Assert.True((await _service.SaveEnvironmentSoundSettings(new IEnvironmentSoundEditViewModel[] { background })).Ok);
            var saved = (await _service.GetEnvironmentSoundsAll()).Single(x => x.ScenarioId == 7);
            // Only the file name is kept from the path, IsBackSound maps to Background, and Order
            // becomes PlayOrder.
            Assert.Equal(("7_1_rain.mp3", EnvironmentSoundType.Background, 1), (saved.FilePath, saved.SoundType, saved.PlayOrder));

            Assert.True((await _service.DeleteBackgroundSoundSettings(saved.Id)).Ok);
            Assert.DoesNotContain(await _service.GetEnvironmentSoundsAll(), x => x.Id == saved.Id);
            // Deleting an id a second time, after it is already gone, fails with a message.
            Assert.Equal("No such background sound", (await _service.DeleteBackgroundSoundSettings(saved.Id)).Message);
        }

        /// <summary>
        /// Disposing the emulators frees their loopback devices before the next test connects its
        /// own.
        /// </summary>
        public void Dispose()
        {
            foreach (var emulator in _emulators)
                emulator.Dispose();
        }
    }
}
