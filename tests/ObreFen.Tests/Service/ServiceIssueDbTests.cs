using System;
using System.Linq;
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
    /// Database jobs through the run's one ObreFenService: a scenario's reset roles, the current
    /// game session, and a player whose phone number is already stored.
    /// </summary>
    [Collection("Database")]
    public class ServiceIssueDbTests
    {
        readonly ObreFenService _service = ServiceFixture.Service;

        [Fact]
        public async Task ResetRoleIsCopiedAndEdited()
        {
            var scenario = await _service.ScenarioCopy((await _service.GetSystemScenarios("en-US"))[0]);
            var role = (await _service.ResetScenarioRoles(scenario)).Roles.First();

            Assert.Equal(role.DisplayName + "-Copy", (await _service.PlayerRoleCopy(role)).DisplayName);
            var parameter = (ParameterBase)role.Parameters.First(x => !x.TypeDescr.IsArray);
            var bytes = parameter.ToBytes();
            bytes[0] ^= 1;
            parameter.SetValue(bytes, bytes.Length);
            Assert.True((await _service.PlayerRoleUpdate(role)).Ok);
            Assert.Equal(bytes, (await _service.GetScenario(scenario.Id, "en-US")).Roles.Single(x => x.Id == role.Id)[(uint)parameter.ParameterType].ToBytes());
            await _service.ScenarioDelete(scenario.Id);
        }

        [Fact]
        public async Task CurrentGameSessionIsNotDeleted()
        {
            var parameters = new StartGameParameters(TeamMask.Red, TimeSpan.FromMinutes(10), TimeSpan.Zero, await _service.GetLastOrDefaultScenario("en-US"),
                new DeviceStartGameParameter[0], new[] { new TeamStartGameParameter(TeamValue.Red, "Red") });
            var session = Assert.IsType<GameStartResult>(await _service.StartGame(parameters)).Session;
            await _service.StopGame();

            Assert.False((await _service.DeleteGameSession(session.Id)).Ok);
            Assert.NotNull(DbManager.Instance.GameSessionStatistics.GetById(session.Id));
        }

        [Fact]
        public async Task PlayerWithAStoredPhoneIsNotAdded()
        {
            var phone = "79" + Guid.NewGuid().ToString("N").Substring(0, 8);
            await _service.PlayerAdd(phone, "Eve", "Elk", "eve.jpg");
            var players = (await _service.GetPlayers()).Length;

            Assert.Null(await _service.PlayerAdd(phone, "Fay", "Fox", "fay.jpg"));
            Assert.Null(await _service.PlayerAdd(new PlayerDataContract(new PlayerData { Name = "Gus", NickName = "Gnu", PhoneNumber = phone })));
            Assert.Equal(players, (await _service.GetPlayers()).Length);
        }
    }
}
