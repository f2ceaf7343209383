/*
 * Reads migrated data back through the shared ServiceFixture.Service instead of the tables, so
 * these checks cover both the seed data and the service methods that return it.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ObreFen.Common;
using ObreFen.Service;
using ObreFen.Tests.Service;
using Xunit;
using static ObreFen.Common.ParametersIdentity;

namespace ObreFen.Tests.Data
{
    /// <summary>
    /// What the migrations give a new database for the app's scenario and sound screens, read through the service:
    /// each scenario's game finish condition and frags counts, and the general start and end sounds with their files.
    /// </summary>
    [Collection("Database")]
    public class MigrationScenarioSoundTests
    {
        readonly ObreFenService _service = ServiceFixture.Service;

        [Fact]
        public async Task EveryScenarioHasTheGameDurationFinishConditionAndFragsCounts()
        {
            // System and custom scenarios are combined. NotEmpty guards against Assert.All passing
            // on an empty list.
            var scenarios = (await _service.GetSystemScenarios("en-US")).Concat(await _service.GetCustomScenarios("en-US")).ToList();

            Assert.NotEmpty(scenarios);
            Assert.All(scenarios, scenario =>
            {
                // Every scenario must report GameDuration. The finish condition is typed as int,
                // and both frags counts as byte.
                Assert.Equal(GameFinishConditionType.GameDuration, scenario.GetScenarioParameter(Parameters.GameFinishConditionType, (GameFinishConditionType)0));
                Assert.Equal(typeof(int), scenario[(uint)Parameters.GameFinishConditionType].TypeDescr.GetParameterElementType());
                Assert.Equal(typeof(byte), scenario[(uint)Parameters.FragsPlayerCount].TypeDescr.GetParameterElementType());
                Assert.Equal(typeof(byte), scenario[(uint)Parameters.FragsTeamCount].TypeDescr.GetParameterElementType());
            });
        }

        [Fact]
        public async Task GeneralStartAndEndGameSoundsHaveTheirFileInEveryLanguage()
        {
            // A null ScenarioId marks a general sound. There must be exactly two, StartGame
            // followed by EndGame, and both must be general-event conditions.
            var general = (await _service.GetEnvironmentSoundsAll()).Where(x => x.ScenarioId == null).ToList();

            Assert.Equal(new[] { (EnvironmentSoundConditionType.GeneralEvent, GameEventType.StartGame), (EnvironmentSoundConditionType.GeneralEvent, GameEventType.EndGame) },
                general.Select(x => (x.Condition.ConditionType, ((GeneralEventSoundCondition)x.Condition).Event)));
            // The file has to exist for every supported language, resolved for the Common team.
            Assert.All(general, sound => Assert.All(LanguageManager.SupportedLanguages,
                language => Assert.True(File.Exists(sound.GetFullPath(language, TeamValue.Common)), sound.FilePath + " " + language)));
        }
    }
}
