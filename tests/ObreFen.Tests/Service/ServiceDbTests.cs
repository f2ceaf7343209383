/*
 * Tests that drive the shared ObreFenService against the database: users and roles, players,
 * scenarios and their roles, weapon parameters, game and fiscal statistics, tournaments and team
 * cards. Each test makes its own rows, using Unique logins, names and phone numbers so that rows
 * left from earlier runs don't trip the service's duplicate checks. Several tests insert entities
 * directly with Insert and DbManager.Instance and then read them back through the service.
 * ChangeParameter gives the scenario, role and weapon tests a known edited value to look for after
 * saving and reloading.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using ObreFen.Common;
using ObreFen.Data;
using ObreFen.Data.Database.Enities;
using ObreFen.Server.Parameters;
using ObreFen.Service;
using Xunit;

namespace ObreFen.Tests.Service
{
    /// <summary>
    /// The service's jobs on the database, each with one mistake the code checks for.
    /// </summary>
    [Collection("Database")]
    public class ServiceDbTests
    {
        // Created (and the database migrated) before a test reads the database directly.
        readonly ObreFenService _service = ServiceFixture.Service;

        /// <summary>
        /// Appends the first 8 hex digits of a new GUID (format "N" has no dashes) to the prefix.
        /// For example, Unique("79") gives "79" followed by 8 hex characters. This keeps each run's
        /// values apart from anything already stored.
        /// </summary>
        static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        // Changes the first single-valued parameter in place and returns its code and new bytes.
        static (uint Code, byte[] Bytes) ChangeParameter(IEnumerable<IParameterContractBase> parameters)
        {
            // The cast to ParameterBase gives access to ToBytes and SetValue. First throws if
            // every parameter is an array.
            var parameter = (ParameterBase)parameters.First(x => !x.TypeDescr.IsArray);
            var bytes = parameter.ToBytes();
            // Flipping the lowest bit always changes the value, so the saved result can't match by
            // chance. For example, 0x05 becomes 0x04 and 0x04 becomes 0x05.
            bytes[0] ^= 1;
            // Writes the flipped bytes back into the same object, so the caller's scenario, role
            // or weapon carries the change into its update call.
            parameter.SetValue(bytes, bytes.Length);
            // Returns the parameter code and bytes so the caller can index the reloaded object by
            // code and compare.
            return ((uint)parameter.ParameterType, bytes);
        }

        [Fact]
        public async Task UsersAndRoles()
        {
            // Relies on a seeded role named "Administrator"; Single fails if it is missing or
            // appears twice.
            var admin = (await _service.GetUserRoles()).Single(x => x.RoleName == "Administrator");
            var login = Unique("admin");

            // A fresh login is accepted.
            Assert.True((await _service.AddUser(login, "hash", "555", admin)).Ok);

            // There is at least the user just added, so this must be true.
            Assert.True(await _service.HasAnyUsers());
            Assert.Equal("Administrator", (await _service.GetUsers()).Single(x => x.Login == login).UserRole.RoleName);
            // The same login with a different hash and phone is refused, so logins are unique.
            Assert.False((await _service.AddUser(login, "other", "556", admin)).Ok);
        }

        [Fact]
        public async Task PlayersAndCache()
        {
            // The second player gets this number plus "1", so the two numbers differ but share a
            // prefix.
            var phone = Unique("79");
            var ann = await _service.PlayerAdd(phone, "Ann Lee", "Ace", "ann.jpg");
            // The contract overload stores fields the four-argument overload doesn't take, such as
            // the passport checked below.
            var bob = await _service.PlayerAdd(new PlayerDataContract(new PlayerData { Name = "Bob", NickName = "Bee", PhoneNumber = phone + "1", ImagePath = "bob.jpg", Passport = "AB 123" }));

            Assert.Equal("Ace", (await _service.GetPlayer(ann.Id)).NickName);
            Assert.Equal("AB 123", (await _service.GetPlayer(bob.Id)).Passport);
            // Both players come back for the shorter number, so the phone lookup is not an exact
            // match.
            Assert.Equal(new[] { ann.Id, bob.Id }, (await _service.GetPlayersByPhone(phone)).Select(x => x.Id).OrderBy(x => x));
            Assert.True((await _service.PlayerUpdate(ann.Id, "Ann Lee", "Ace2", phone)).Ok);
            Assert.True((await _service.PlayerUpdate(new PlayerDataContract(new PlayerData { Id = bob.Id, Name = "Bob B", City = "Riga", Address = "Elm st. 2", PhoneNumber = phone + "1", ImagePath = "bob.jpg" }))).Ok);
            Assert.Equal("Ace2", (await _service.GetPlayer(ann.Id)).NickName);
            // The synchronous list already shows the city from the update just made.
            Assert.Equal("Riga", _service.GetPlayersSync().Single(x => x.Id == bob.Id).City);
            Assert.Equal("Elm st. 2", (await _service.GetPlayer(bob.Id)).Address);

            // A phone number already stored saves no edit, and the client base keeps the player's own.
            Assert.False((await _service.PlayerUpdate(new PlayerDataContract(new PlayerData { Id = bob.Id, Name = "Bob B", PhoneNumber = phone }))).Ok);
            // The refused edit left the stored number as it was, the original number plus "1".
            Assert.Equal(phone + "1", (await _service.GetPlayer(bob.Id)).PhoneNumber);

            Assert.True((await _service.PlayerDelete(bob.Id)).Ok);
            Assert.DoesNotContain(await _service.GetPlayers(), x => x.Id == bob.Id);
            // int.MaxValue is an id no player has, so the update reports a missing player instead
            // of failing.
            Assert.Equal("Player not found", (await _service.PlayerUpdate(int.MaxValue, "x", "y", "z")).Message);
            // The overload that takes a device address checks the device first and reports its own
            // message for an address with no device.
            Assert.Equal("Device not found", (await _service.PlayerUpdate(PhysicalAddress.Parse("02-00-00-00-00-01"), ann.Id, "x", "y", phone, "ann.jpg", null)).Message);

            // A phone number already stored adds no player.
            var players = (await _service.GetPlayers()).Length;
            // Both PlayerAdd overloads return null instead of a player when the phone number is
            // taken.
            Assert.Null(await _service.PlayerAdd(phone, "Fay", "Fox", "fay.jpg"));
            Assert.Null(await _service.PlayerAdd(new PlayerDataContract(new PlayerData { Name = "Gus", NickName = "Gnu", PhoneNumber = phone })));
            // The count taken before the two refused adds is unchanged, so nothing was stored.
            Assert.Equal(players, (await _service.GetPlayers()).Length);
        }

        [Fact]
        public async Task Scenarios()
        {
            // The test expects at least one system scenario to exist.
            var system = await _service.GetSystemScenarios("en-US");
            Assert.NotEmpty(system);
            // The number of system scenarios is the same in both languages; only their localized
            // texts may differ.
            Assert.Equal(system.Length, (await _service.GetSystemScenarios("ru-RU")).Length);
            // The assertion expects a system scenario as the last-or-default one for en-US at this
            // point.
            Assert.True((await _service.GetLastOrDefaultScenario("en-US")).IsSystem);

            // The copy is a new custom scenario whose display name is the source name plus
            // "-Copy".
            var copy = await _service.ScenarioCopy(system[0]);
            Assert.Equal(system[0].DisplayName + "-Copy", copy.DisplayName);
            // A copy made while reading in en-US is also listed among the ru-RU custom scenarios,
            // so custom scenarios are shared across languages.
            Assert.Contains(await _service.GetCustomScenarios("ru-RU"), x => x.Id == copy.Id);
            // The copy has the same set of role codes as its source; the sort makes the comparison
            // independent of order.
            Assert.Equal(system[0].Roles.Select(x => x.Code).OrderBy(x => x), copy.Roles.Select(x => x.Code).OrderBy(x => x));

            // Edits one parameter of the copy in place; ScenarioUpdate then saves the whole
            // scenario object.
            var (code, bytes) = ChangeParameter(copy.Parameters);
            Assert.True((await _service.ScenarioUpdate(copy)).Ok);
            // Reloads from the service and looks the parameter up by code to prove the edited
            // bytes were stored.
            Assert.Equal(bytes, (await _service.GetScenario(copy.Id, "en-US"))[code].ToBytes());

            // Removes a role so that the reset below has something to restore.
            Assert.True((await _service.PlayerRoleDelete(copy.Roles.First().Id)).Ok);
            // Resetting brings the role list back to the source's number of roles.
            var reset = await _service.ResetScenarioRoles(copy);
            Assert.Equal(system[0].Roles.Count(), reset.Roles.Count());

            // After deletion the scenario can't be read, and a second delete reports failure.
            Assert.True((await _service.ScenarioDelete(copy.Id)).Ok);
            Assert.Null(await _service.GetScenario(copy.Id, "en-US"));
            // Deleting an id that is already gone returns a result that is not Ok instead of
            // throwing.
            Assert.False((await _service.ScenarioDelete(copy.Id)).Ok);
        }

        [Fact]
        public async Task PlayerRoles()
        {
            // Works on a copy so that system roles stay untouched; the copy is deleted at the end.
            var scenario = await _service.ScenarioCopy((await _service.GetSystemScenarios("en-US"))[0]);
            // A reset role is copied and edited like any other.
            var role = (await _service.ResetScenarioRoles(scenario)).Roles.First();

            // A role copy is named like a scenario copy, with "-Copy" appended.
            var copy = await _service.PlayerRoleCopy(role);
            Assert.Equal(role.DisplayName + "-Copy", copy.DisplayName);
            var (code, bytes) = ChangeParameter(copy.Parameters);
            Assert.True((await _service.PlayerRoleUpdate(copy)).Ok);
            // The edit is checked on the role as read back through its scenario, matched by the
            // copy's id.
            Assert.Equal(bytes, (await _service.GetScenario(scenario.Id, "en-US")).Roles.Single(x => x.Id == copy.Id)[code].ToBytes());

            Assert.True((await _service.PlayerRoleDelete(copy.Id)).Ok);
            Assert.DoesNotContain((await _service.GetScenario(scenario.Id, "en-US")).Roles, x => x.Id == copy.Id);
            Assert.False((await _service.PlayerRoleDelete(copy.Id)).Ok);
            // Cleans up the scenario copy; the result is not checked.
            await _service.ScenarioDelete(scenario.Id);
        }

        [Fact]
        public async Task EveryScenarioHasItsTargetRole()
        {
            // Each pair is a language and the display name the Target role must have in that
            // language.
            foreach (var (language, name) in new[] { ("en-US", "Target"), ("ru-RU", "Цель") })
            {
                // Checks system and custom scenarios together, including any copies other tests
                // left behind.
                var scenarios = (await _service.GetSystemScenarios(language)).Concat(await _service.GetCustomScenarios(language)).ToList();

                Assert.NotEmpty(scenarios);
                // Single requires exactly one Target role per scenario. Its name must be the
                // localized one for the language asked for.
                Assert.All(scenarios, s => Assert.Equal(name, s.Roles.Single(x => x.Code == PlayerRoleType.Target.ToString()).DisplayName));
            }
        }

        [Fact]
        public async Task Weapons()
        {
            // The pistol has a system set and a custom set of parameters, told apart by IsSystem.
            var system = await _service.GetSystemWeaponDataByType(WeaponType.Pistol);
            var custom = await _service.GetCustomWeaponDataByType(WeaponType.Pistol);
            Assert.True(system.IsSystem && !custom.IsSystem);
            // Both sets recommend a role with the same code.
            Assert.Equal(system.RecommendedRole.Code, custom.RecommendedRole.Code);

            var (code, bytes) = ChangeParameter(custom.Parameters);
            // A parameter code the pistol doesn't have.
            var unknownCode = 0x7FFFFFFFu;
            // Saves by code. The known code gets the edited bytes and the unknown code gets one
            // arbitrary byte.
            var saved = await _service.SaveCustomWeaponDataByType(WeaponType.Pistol, new Dictionary<uint, byte[]> { [code] = bytes, [unknownCode] = new byte[] { 1 } });
            Assert.Equal(bytes, saved[code].ToBytes());
            // The unknown code comes back as null in the saved set; it adds no parameter.
            Assert.Null(saved[unknownCode]);
            Assert.Equal(bytes, (await _service.GetCustomWeaponDataByType(WeaponType.Pistol))[code].ToBytes());

            // Resetting returns the custom set to the system values, and the stored custom set
            // matches them too.
            Assert.Equal(system[code].ToBytes(), (await _service.ResetCustomWeaponDataByType(WeaponType.Pistol))[code].ToBytes());
            Assert.Equal(system[code].ToBytes(), (await _service.GetCustomWeaponDataByType(WeaponType.Pistol))[code].ToBytes());
        }

        [Fact]
        public async Task GameStatisticsAndSessions()
        {
            // The start time is far from any other game's, so the one-minute window query below
            // finds only this game.
            var start = new DateTime(2090, 5, 1, 10, 0, 0, DateTimeKind.Utc);
            var session = new GameSessionStatisticData { SessionStartTime = start };
            // The rows are inserted parent first: session, game, team, then device statistic. Each
            // row references the one inserted before it.
            session.Insert();
            var game = new GameStatisticData { GameSession = session, GameId = Guid.NewGuid(), GameStartTime = start, ScenarioName = "Duel", TeamsCount = 1, TeamsColors = new[] { "Red" } };
            game.Insert();
            var team = new TeamStatisticData { GameStatistic = game, Color = TeamValue.Red, FragsCount = 3 };
            team.Insert();
            // Uses a seeded system role with code "Sniper" for the device statistic.
            var role = DbManager.Instance.PlayerRoleDatas.First(x => x.IsSystem && x.Code == "Sniper");
            var device = new DeviceGameStatisticData { TeamStatistic = team, PlayerRole = role, FragsCount = 3, WeaponsName = new[] { "Pistol" }, Achievements = new string[0] };
            device.Insert();
            var player = await _service.PlayerAdd(Unique("79"), "Cid", "Cat", "cid.jpg");

            // Looked up by the game's Guid. The nested team and device statistics come back with
            // it.
            var stored = await _service.GetGameStatistic(game.GameId);
            Assert.Equal(3, stored.TeamsStatistic.Single().DevicesStatistic.Single().FragsCount);
            // The integer-id overload finds the same game.
            Assert.Equal(game.GameId, (await _service.GetGameStatistic(game.Id)).GameId);
            Assert.Equal(game.Id, (await _service.GetGameSession(session.Id)).GameStatistics.Single().Id);
            Assert.Equal(game.Id, (await _service.GetSessionStatistic(session.Id)).GameStatistics.Single().Id);
            var range = await _service.GetGameStatisticDatesRange();
            // The dates range is in local time, so the UTC start is converted before the
            // comparison.
            Assert.InRange(start.ToLocalTime(), range.Item1, range.Item2);
            Assert.Equal(game.Id, (await _service.GetGameStatisticShortDataList(start.AddMinutes(-1), start.AddMinutes(1))).Single().Id);
            Assert.Equal(game.Id, (await _service.GetLastGameStatistic()).Id);
            Assert.Equal(device.Id, (await _service.GetSessionDevicesStatistic(session.Id)).Single().Id);
            Assert.Equal(device.Id, (await _service.GetGameDevicesStatistic(game.Id)).Single().Id);

            // Attaches the new player to the device statistic, which is then read back with that
            // player.
            Assert.True((await _service.UpdateDeviceGameStatistic(device.Id, "Cat", "Cid", "555", player.Id)).Ok);
            Assert.Equal(player.Id, (await _service.GetDeviceStatistic(device.Id)).Player.Id);
            // int.MaxValue is an unused statistic id and gives the "Stats not found" message.
            Assert.Equal("Stats not found", (await _service.UpdateDeviceGameStatistic(int.MaxValue, "a", "b", "c", null)).Message);

            var exported = new DateTime(2090, 5, 2, 0, 0, 0, DateTimeKind.Utc);
            Assert.True((await _service.SaveGameStatisticExportTime(game.GameId, exported)).Ok);
            // The export time comes back in local time; converting it to UTC gives the saved
            // value.
            Assert.Equal(exported, (await _service.GetGameStatistic(game.GameId)).LastGameServerExportTime.Value.ToUniversalTime());
            // A game Guid that doesn't exist is refused.
            Assert.False((await _service.SaveGameStatisticExportTime(Guid.NewGuid(), exported)).Ok);

            // Re-reads the game so the copy also holds the export time before the row is deleted.
            stored = await _service.GetGameStatistic(game.GameId);
            Assert.True((await _service.DeleteGameStatistic(game.GameId)).Ok);
            Assert.Null(await _service.GetGameStatistic(game.GameId));
            // Adding the deleted game back from the copy restores its nested team and device rows.
            Assert.True((await _service.AddGameStatistic(stored)).Ok);
            Assert.Equal(3, (await _service.GetGameStatistic(game.GameId)).TeamsStatistic.Single().DevicesStatistic.Single().FragsCount);
            // After the statistic with the player's device row is added back, the player's last
            // visit date equals the game's start.
            Assert.Equal(start, (await _service.GetPlayer(player.Id)).LastVisitDate.ToUniversalTime());
            Assert.True((await _service.DeleteGameStatistic(game.GameId)).Ok);
            Assert.False((await _service.DeleteGameStatistic(game.GameId)).Ok);

            Assert.True((await _service.PlayerDelete(player.Id)).Ok);
            // With the linked player deleted, adding the statistic fails with a message and stores
            // nothing, as the next line shows.
            Assert.NotEmpty((await _service.AddGameStatistic(stored)).Message);
            Assert.Null(await _service.GetGameStatistic(game.GameId));
        }

        [Fact]
        public async Task DeviceStatisticShowsRoleInCurrentLanguage()
        {
            // A device statistic holding only a seeded system role is enough to read its role
            // name.
            var role = DbManager.Instance.PlayerRoleDatas.First(x => x.IsSystem && x.Code == "Medic");
            var device = new DeviceGameStatisticData { PlayerRole = role };
            device.Insert();
            // LanguageManager.Instance is shared, so the current language is saved here and
            // restored in finally whatever the assertion does.
            var language = LanguageManager.Instance.CurrentLanguage;
            try
            {
                // Switches the service's current language, which decides the language of the role
                // name returned.
                LanguageManager.Instance.CurrentLanguage = CultureInfo.GetCultureInfo("ru-RU");
                                // The expected text is taken from the role's own ru-RU
                                // localization, matched by code ignoring case.
                                var russian = role.Localizations.Single(x => x.LocalizationCode.Equals("ru-RU", StringComparison.OrdinalIgnoreCase)).DisplayName;
                Assert.Equal(russian, (await _service.GetDeviceStatistic(device.Id)).PlayerRole.DisplayName);
            }
            finally
            {
                // Restores the saved language so later tests read in the language they had before.
                LanguageManager.Instance.CurrentLanguage = language;
            }
        }

        [Fact]
        public async Task FiscalStatistics()
        {
            var start = new DateTime(2091, 3, 1, 10, 0, 0, DateTimeKind.Utc);
            var session = new GameSessionStatisticData { SessionStartTime = start };
            session.Insert();
            // A session with no fiscal row still returns a contract, with Id 0, not null.
            Assert.Equal(0, (await _service.GetFiscalStatisticForSession(session.Id)).Id);

            // No Id is given, so this saves a new fiscal row for the session.
            Assert.True((await _service.SaveFiscalStatistic(new FiscalStatisticDataContract(new FiscalStatisticData { GameSession = session, Cost = 100, ClientName = "ACME" }))).Ok);
            var saved = await _service.GetFiscalStatisticForSession(session.Id);
            Assert.Equal(100, saved.Cost);
            // Passing the existing Id updates that row instead of adding a second one, so the date
            // query below finds exactly one.
            Assert.True((await _service.SaveFiscalStatistic(new FiscalStatisticDataContract(new FiscalStatisticData { Id = saved.Id, GameSession = session, Cost = 150 }))).Ok);
            // Queries from the day before to the day after the session's start. The 2091 date
            // keeps other fiscal rows out of the range.
            var listed = Assert.Single(await _service.GetFiscalStatistic(start.Date.AddDays(-1), start.Date.AddDays(1)));
            Assert.Equal((saved.Id, 150m), (listed.Id, listed.Cost));

            // int.MaxValue is an id no session has; saving fiscal data for it fails.
            var unknownSession = new GameSessionStatisticData { Id = int.MaxValue };
            Assert.False((await _service.SaveFiscalStatistic(new FiscalStatisticDataContract(new FiscalStatisticData { GameSession = unknownSession }))).Ok);
        }

        [Fact]
        public async Task TournamentsTeamsCategoriesAndTeamCards()
        {
            var name = Unique("Cup");
            // The Add methods return an ObjectResult whose Content is the stored entity, including
            // its new Id.
            var tournament = (TournamentData)((ObjectResult)await _service.AddTournament(new TournamentData { TournamentName = name })).Content;
            var team = (TeamData)((ObjectResult)await _service.AddTeam(new TeamData { TeamName = name })).Content;
            var category = (CategoryData)((ObjectResult)await _service.AddCategory(new CategoryData { CategoryName = name })).Content;
            Assert.True((await _service.EditTournament(new TournamentData { Id = tournament.Id, TournamentName = name + "!" })).Ok);
            Assert.True((await _service.EditTeam(new TeamData { Id = team.Id, TeamName = name + "!" })).Ok);
            Assert.True((await _service.EditCategory(new CategoryData { Id = category.Id, CategoryName = name + "!" })).Ok);
            Assert.Contains(await _service.GetTournaments(), x => x.TournamentName == name + "!");
            Assert.Contains(await _service.GetTeams(), x => x.TeamName == name + "!");
            Assert.Contains(await _service.GetCategories(), x => x.CategoryName == name + "!");
            // Editing an id that doesn't exist is refused.
            Assert.False((await _service.EditTeam(new TeamData { Id = int.MaxValue, TeamName = "x" })).Ok);

            // The card ties the tournament, team and category created above together.
            var card = (ITeamCardContract)((ObjectResult)await _service.AddTeamCard(new TeamCardContract(new TeamCardData { Tournament = tournament, Team = team, Category = category }))).Content;
            var player = await _service.PlayerAdd(Unique("79"), "Dan", "Dog", "dan.jpg");
            // Adding a player to the card shows up in GetTeamCards, along with the tournament's
            // edited name.
            Assert.True((await _service.AddPlayerToTeamCard(card, player)).Ok);
            var listed = (await _service.GetTeamCards()).Single(x => x.Id == card.Id);
            Assert.Equal((name + "!", player.Id), (listed.Tournament.TournamentName, listed.Players.Single().Id));
            Assert.True((await _service.RemovePlayerFromTeamCard(card, player)).Ok);
            // The player is no longer on the card, so a second removal fails.
            Assert.False((await _service.RemovePlayerFromTeamCard(card, player)).Ok);

            Assert.True((await _service.DeleteTeamCard(card)).Ok);
            Assert.DoesNotContain(await _service.GetTeamCards(), x => x.Id == card.Id);
            // The card is deleted first, then the tournament, team and category it referenced.
            Assert.True((await _service.DeleteTournament(tournament)).Ok && (await _service.DeleteTeam(team)).Ok && (await _service.DeleteCategory(category)).Ok);
            Assert.DoesNotContain(await _service.GetTournaments(), x => x.Id == tournament.Id);
        }

        [Fact]
        public async Task CurrentGameSessionIsNotDeleted()
        {
            // Starts a real game on the last or default scenario, with no devices and one red
            // team, to open a game session.
            var parameters = new StartGameParameters(TeamMask.Red, TimeSpan.FromMinutes(10), TimeSpan.Zero, await _service.GetLastOrDefaultScenario("en-US"),
                new DeviceStartGameParameter[0], new[] { new TeamStartGameParameter(TeamValue.Red, "Red") });
            // StartGame returns a GameStartResult carrying the session; any other result type
            // fails here.
            var session = Assert.IsType<GameStartResult>(await _service.StartGame(parameters)).Session;
            await _service.StopGame();

            // Stopping the game leaves its session current, so deleting it is refused and the row
            // stays.
            Assert.False((await _service.DeleteGameSession(session.Id)).Ok);
            Assert.NotNull(DbManager.Instance.GameSessionStatistics.GetById(session.Id));
        }
    }
}
