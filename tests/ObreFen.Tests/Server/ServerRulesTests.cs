/*
 * Tests server-layer rules in memory, without any socket traffic. It covers how ReadResponse
 * classifies datagrams for each protocol version, datagram serialization round-trips, parameter
 * descriptors and value conversion, offline statistic scoring, in-game achievements, and the
 * server's own address and endpoint comparers. Only the first test creates an ObreFenServer, and
 * only to call ReadResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using ObreFen.Common;
using ObreFen.Common.Extensions;
using ObreFen.Server;
using ObreFen.Server.Parameters;
using ObreFen.Server.Statistic;
using Xunit;

namespace ObreFen.Tests.Server
{
    public class ServerRulesTests
    {
        /// <summary>
        /// The source endpoint given to every datagram built here.
        /// </summary>
        private static readonly IPEndPoint Device = new IPEndPoint(IPAddress.Loopback, 40001);

        /// <summary>
        /// Looks up a version by display name. First throws if no version has that name.
        /// </summary>
        private static ProtocolVersion Version(string name) => ProtocolVersion.AvailableVersions.First(x => x.Name == name);

        private static byte[] Hex(string hex) => Convert.FromHexString(hex.Replace(" ", ""));

        /// <summary>
        /// For V11, a six-byte datagram is Ok with two data bytes. The same first three bytes
        /// alone, a different first byte, or a single byte are all undefined ParseFail. For V10,
        /// nine bytes give DatFinished with one data byte, and seven bytes fail. The four-byte
        /// mobile datagram is InProcess with no data.
        /// </summary>
        [Theory]
        [InlineData("V11", "32 4F 03 00 01 02", false, DatagramStatus.Ok, 2)]
        [InlineData("V11", "32 4F 03", true, DatagramStatus.ParseFail, 0)]
        [InlineData("V11", "33 4F 03 00", true, DatagramStatus.ParseFail, 0)]
        [InlineData("V11", "32", true, DatagramStatus.ParseFail, 0)]
        [InlineData("V10", "31 4E 46 4F 05 00 07 03 AA", false, DatagramStatus.DatFinished, 1)]
        [InlineData("V10", "31 4E 46 4F 05 00 07", true, DatagramStatus.ParseFail, 0)]
        [InlineData("V11 Mobile", "4D 4F 04 01", false, DatagramStatus.InProcess, 0)]
        public void RouterReadsEachVersionsHeaderAndDropsShortOrForeignDatagrams(string version, string hex, bool undefined, DatagramStatus status, int dataLength)
        {
            // The server is disposed at the end of the test.
            using var server = new ObreFenServer(LogManager.ServerLog);

            var datagram = server.ReadResponse(Version(version), new UdpReceiveResult(Hex(hex), Device));

            Assert.Equal(undefined, datagram.IsPackageUndefined);
            Assert.Equal(status, datagram.Status);
            // Null Data counts as zero bytes.
            Assert.Equal(dataLength, datagram.Data?.Length ?? 0);
        }

        [Theory]
        [InlineData("V10")]
        [InlineData("V11.1")]
        [InlineData("V11 Mobile")]
        public void DatagramsRoundTripAndAnswersMatchTheirRequests(string name)
        {
            var version = Version(name);
            var data = new ByteBuffer(new byte[] { 1, 2, 3 });
            // Each version builds a request carrying the payload 1 2 3. It is serialized with
            // ToBytes and read back with that type's buffer constructor.
            IDatagram request = name == "V10" ? new DatagramV10(version, Device, CommandTypeLegacy.ReadParams, 7, data)
                : name == "V11 Mobile" ? new DatagramMobile(version, Device, MobileCommandType.CheckGame, DatagramStatus.InProcess, data)
                : new DatagramV11(version, Device, CommandType.GetStatistic, 0, data);
            var buffer = new ByteBuffer(request.ToBytes());

            // The answer gets a new endpoint with the same address and port, so matching cannot
            // depend on reusing the same endpoint object.
            IDatagram answer = name == "V10" ? new DatagramV10(version, new IPEndPoint(IPAddress.Loopback, Device.Port), buffer)
                : name == "V11 Mobile" ? new DatagramMobile(version, new IPEndPoint(IPAddress.Loopback, Device.Port), buffer)
                : new DatagramV11(version, new IPEndPoint(IPAddress.Loopback, Device.Port), buffer);

            Assert.True(request.EqualsTo(answer));
            Assert.Equal(request.GetDatagramTypeDescription(), answer.GetDatagramTypeDescription());
            Assert.Equal(new byte[] { 1, 2, 3 }, answer.Data.GetData());
            // A clone keeps its version.
            Assert.Equal(version, ((IDatagram)((ICloneable)answer).Clone()).Version);
        }

        /// <summary>
        /// The descriptor is the 4-byte id 0x04020001 followed by one flags byte, which chooses the
        /// parameter class. Little-endian values come back as 2C 01 = 300, D8 = -40 and 00 00 03 0B
        /// = 0x0B030000 = 184745984, and the byte array reads as text.
        /// </summary>
        [Theory]
        [InlineData(0x42, "2C 01", typeof(Parameter<ushort>), "300")]
        [InlineData(0x21, "D8", typeof(Parameter<sbyte>), "-40")]
        [InlineData(0x04, "00 00 03 0B", typeof(Parameter<uint>), "184745984")]
        [InlineData(0x81, "46 6C 61 67", typeof(ArrayParameter<byte>), "Flag")]
        public void ParameterDescriptorGivesTheValueTypeAndConvertsValues(byte flags, string value, Type type, string text)
        {
            var description = new ParameterTypeDescription(new ByteBuffer(DeviceExtension.ConcatArrays(BitConverterEx.ToBytes(0x04020001u), new[] { flags })), ProtocolVersion.V11, null);
            var parameter = ParameterBase.CreateParameter(description, 0, ParametersIdentity.ParametersGroupContainerType.Preset, DeviceType.Complex);
            var bytes = Hex(value);

            // An array parameter takes the length of the bytes given, and a scalar takes the
            // descriptor's ByteLength.
            parameter.SetValue(bytes, description.IsArray ? bytes.Length : description.ByteLength);

            Assert.IsType(type, parameter);
            Assert.Equal(text, parameter.ToValueString());
            Assert.Equal(bytes, parameter.ToBytes());
            // Writability must follow bit 0x40 of the flags, so only 0x42 is writable.
            Assert.Equal((flags & 0x40) != 0, ((IParameterTypeDescription)description).IsWritable);
        }

        /// <summary>
        /// The first byte packs param0 into the high four bits and the event type into the low
        /// four. It is followed by param1, the two bytes of param2, and the four bytes of 1000u.
        /// </summary>
        private static IDeviceEvent Event(DeviceEventType type, TeamValue param0, byte param1, ushort param2) =>
            DeviceEvent.CreateEvent(DeviceType.Complex, DateTime.UtcNow, "player",
                new ByteBuffer(DeviceExtension.ConcatArrays(new[] { (byte)(((byte)param0 << 4) | (byte)type), param1 }, BitConverterEx.ToBytes(param2), BitConverterEx.ToBytes(1000u))));

        [Fact]
        public void OfflineStatisticsCountShotsHitsAndKillsForBothPlayers()
        {
            var red = PhysicalAddress.Parse("02-00-00-00-01-01");
            var blue = PhysicalAddress.Parse("02-00-00-00-01-02");
            var game = new OfflineGameStatistic(Guid.NewGuid());
            // The StartGame param2 gives each player's id, 1 for Red and 2 for Blue, and the
            // result is keyed by these ids. The wound and kill events on Blue name opponent 1.
            game.SubmitDeviceEvents(red, "Red", new List<IDeviceEvent>
            {
                Event(DeviceEventType.StartGame, TeamValue.Red, 0, 1),
                Event(DeviceEventType.ShotTrigger, TeamValue.Red, 0, 5)
            });
            game.SubmitDeviceEvents(blue, "Blue", new List<IDeviceEvent>
            {
                Event(DeviceEventType.StartGame, TeamValue.Blue, 0, 2),
                Event(DeviceEventType.WoundedByEnemy, TeamValue.Red, 10, 1),
                Event(DeviceEventType.KilledBySkill, TeamValue.Red, (byte)KillReasonType.Opponent, 1)
            });
            var points = new Dictionary<GameEventType, int>
            {
                { GameEventType.HitsCountChanged, 2 }, { GameEventType.EnemiesCountChanged, 10 }, { GameEventType.FragsCountChanged, -5 }, { GameEventType.Deaths, -3 }
            };

            var stats = game.ProcessStats(points).ToDictionary(x => x.PlayerId);

            // Red's 12 matches one hit at 2 plus one EnemiesCountChanged at 10. Blue's -3 is one
            // death.
            Assert.Equal((5, 1, 1, 0, 0, 12), (stats[1].ShotsCount, stats[1].HitsCount, stats[1].FragsCount, stats[1].WoundsCount, stats[1].DeathsCount, stats[1].RatePoints));
            // 1 hit out of 5 shots gives 0.2.
            Assert.Equal(0.2m, stats[1].Accuracy);
            Assert.Equal((0, 0, 0, 1, 1, -3), (stats[2].ShotsCount, stats[2].HitsCount, stats[2].FragsCount, stats[2].WoundsCount, stats[2].DeathsCount, stats[2].RatePoints));
        }

        [Fact]
        public void OfflineStatisticsCountADeathByAnUnknownOpponent()
        {
            var game = new OfflineGameStatistic(Guid.NewGuid());
            game.SubmitDeviceEvents(PhysicalAddress.Parse("02-00-00-00-01-03"), "Blue", new List<IDeviceEvent>
            {
                Event(DeviceEventType.StartGame, TeamValue.Blue, 0, 2),
                Event(DeviceEventType.KilledBySkill, TeamValue.None, (byte)KillReasonType.Opponent, 9)
            });

            // The killer has no team and id 9 is not in the game, yet the death still counts and
            // costs its -3.
            var stats = game.ProcessStats(new Dictionary<GameEventType, int> { { GameEventType.Deaths, -3 } }).Single();

            Assert.Equal((1, -3), (stats.DeathsCount, stats.RatePoints));
        }

        [Fact]
        public void AchievementsForFirstKillFirstDeathDoubleKillAndWholeTeamKilled()
        {
            // One Red and two Blue devices are registered, so killing both Blue players wipes out
            // a whole team.
            var controller = new InGameAchievementController();
            controller.AddTeamDevice(TeamValue.Red);
            controller.AddTeamDevice(TeamValue.Blue);
            controller.AddTeamDevice(TeamValue.Blue);
            var killer = new OfflineDeviceStatistic(PhysicalAddress.Parse("02-00-00-00-02-01"), 1, TeamValue.Red, "Red", new List<IDeviceEvent>());
            var victims = new[] { (ushort)2, (ushort)3 }.Select(id => new OfflineDeviceStatistic(PhysicalAddress.Parse($"02-00-00-00-02-0{id}"), id, TeamValue.Blue, "Blue", new List<IDeviceEvent>())).ToArray();

            // Builds a complex update for the player, attaches the opponent, runs it through the
            // shared controller, and returns the achievements it gained.
            AchievementType[] Submit(GameEventType type, OfflineDeviceStatistic player, OfflineDeviceStatistic opponent)
            {
                var update = DeviceStatisticUpdate.CreateComplexUpdate(player.DeviceId, DeviceType.Complex, type, DateTime.Now, player.PlayerId, player.TeamColor, player.PlayerGameNickName, 0);
                update.SetOpponent(opponent);
                controller.ProcessAchievements(update);
                return update.Achievements.ToArray();
            }

            Assert.Equal(new[] { AchievementType.SHARK_EAT_BLOOD }, Submit(GameEventType.KILL, killer, victims[0]));
            Assert.Equal(new[] { AchievementType.BROKEN_LEG }, Submit(GameEventType.DEATH, victims[0], killer));
            // Red's second kill is expected to give DOUBLEKILL and, now that both Blue devices are
            // dead, FLAWLESS_VICTORY. The second death after that gets nothing.
            Assert.Equal(new[] { AchievementType.DOUBLEKILL, AchievementType.FLAWLESS_VICTORY }, Submit(GameEventType.KILL, killer, victims[1]));
            Assert.Empty(Submit(GameEventType.DEATH, victims[1], killer));
        }

        /// <summary>
        /// A 6-byte address matches an 8-byte one with the same first six bytes. Addresses that
        /// differ anywhere in those six bytes do not match, while bytes beyond the sixth are
        /// ignored.
        /// </summary>
        [Theory]
        [InlineData("02-00-00-00-00-11", "02-00-00-00-00-11-00-00", true)]
        [InlineData("02-00-00-00-00-11", "02-00-00-00-00-12-00-00", false)]
        [InlineData("02-00-00-00-00-63", "02-00-00-00-01-00", false)]
        [InlineData("02-00-00-00-00-11-AA-BB", "02-00-00-00-00-11-CC-DD", true)]
        public void ServerComparersMatchAddressesOnTheirFirstSixBytesAndEndPointsByValue(string first, string second, bool equal)
        {
            // These are the Server namespace comparers, not the Common ones tested in
            // IdentityTests.
            var comparer = new ObreFen.Server.ServerPhysicalAddressComparer();

            Assert.Equal(equal, comparer.Equals(PhysicalAddress.Parse(first), PhysicalAddress.Parse(second)));
            Assert.True(new ObreFen.Server.IPEndPointComparer().Equals(new IPEndPoint(IPAddress.Loopback, 5), new IPEndPoint(IPAddress.Parse("127.0.0.1"), 5)));
        }
    }
}
