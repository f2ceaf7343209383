/*
 * Describes one game with its teams, scoring settings and session for demo display, built either
 * from explicit values or by CreateRandom. CreateRandom draws a duration and a start time, builds
 * one random team statistic per distinct team color and marks one team as the winner. It then
 * passes everything to the constructor. The constructor derives team colors, team count and player
 * count from the team list once. These are stored values and do not follow later changes to
 * TeamsStatistic.
 */
using ObreFen.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObreFen.WPF
{
    public class MockGameStatisticDataContract : IGameStatisticDataContract
    {
        public MockGameStatisticDataContract(int deathPoints, int deviceCapturingPoints, int fragPoints, TimeSpan gameDuration, DateTime? gameFinishTime, Guid gameId,
                    DateTime gameStartTime, int hitPoints, int revivePoints, string scenarioName, string scenarioTypeName, IEnumerable<ITeamStatisticDataContract> teamsStatistic,
                    IGameSessionStatisticDataContract gameSession)
        {
            DeathPoints = deathPoints;
            DeviceCapturingPoints = deviceCapturingPoints;
            FragPoints = fragPoints;
            GameDuration = gameDuration;
            GameFinishTime = gameFinishTime;
            GameId = gameId;
            GameStartTime = gameStartTime;
            HitPoints = hitPoints;
            RevivePoints = revivePoints;
            ScenarioName = scenarioName;
            ScenarioTypeName = scenarioTypeName;
            TeamsStatistic = teamsStatistic;
            GameSession = gameSession;
            // Each derived value enumerates teamsStatistic again, so the sequence must be
            // re-enumerable. For example, teams with 20 and 17 device entries give TeamsCount 2
            // and PlayersCount 37.
            TeamsColors = teamsStatistic.Select(t => t.Color).ToArray();
            TeamsCount = teamsStatistic.Count();
            PlayersCount = teamsStatistic.Sum(t => t.DevicesStatistic.Count());
        }

        public bool IsOffline { get; set; }

        public int DeathPoints { get; set; }

        public int DeviceCapturingPoints { get; set; }

        public int FragPoints { get; set; }

        public bool FriendlyFireMode { get; set; }

        public TimeSpan GameDuration { get; set; }

        public DateTime? GameFinishTime { get; set; }

        public Guid GameId { get; set; }

        public DateTime GameStartTime { get; set; }

        public int HitPoints { get; set; }

        public bool IsCustomScenario { get; set; }

        public int KillTeammatePoints { get; set; }

        public int RevivePoints { get; set; }

        public string ScenarioName { get; set; }

        public string ScenarioTypeName { get; set; }

        public string TournamentName { get; set; }

        public DateTime? LastGameServerExportTime { get; set; }

        public IEnumerable<ITeamStatisticDataContract> TeamsStatistic { get; set; }

        public bool VampireMode { get; set; }

        public IGameSessionStatisticDataContract GameSession { get; set; }

        public bool HasFieldDevices { get; set; }

        public int FlagSetPoints { get; set; }

        public int DeviceDestroyPoints { get; set; }

        public int DeviceKeepingPoints { get; set; }

        public GameFinishConditionType GameFinishCondition { get; set; }

        public IRSensorModeType IRSensorMode { get; set; }

        public byte BackgroundBrightness { get; set; }

        public DamageGlowColor DamageGlowColor { get; set; }

        public bool RestoreCatridgesOnRespawn { get; set; }

        public int DeviceExplosionPoints => 0;

        public TeamValue[] TeamsColors { get; set; }

        public int TeamsCount { get; set; }

        public int PlayersCount { get; set; }

        /// <summary>
        /// Returns the default TeamValue instead of deriving a leader from the teams' IsWinner
        /// flags.
        /// </summary>
        public TeamValue LeaderTeamColor => default(TeamValue);

        public int Id => 0;

        public static IGameStatisticDataContract CreateRandom(IGameSessionStatisticDataContract gameSession, int? teamCount = null)
        {
            var gameDuration = TimeSpan.FromMinutes(RandomProvider.GetInt(10,60));
            // The start is drawn from the window between 30 days and 1 day ago. The finish time
            // passed below is this start plus gameDuration, so start, duration and finish agree.
            var gameStartTime = RandomProvider.GetDateTime(DateTime.Now.AddDays(-30), DateTime.Now.AddDays(-1));
            var teamsStatistic = new List<ITeamStatisticDataContract>();
            // An explicit teamCount overrides the random one. It must not exceed 4, because colors
            // are taken by index from a four-element list.
            var teamsCount = teamCount.HasValue ? teamCount.Value : RandomProvider.GetInt(1, 5);
            // The TeamValue values 0 to 3 are shuffled and handed out in order, so teams in one
            // game never share a color. For example, shuffled [2, 0, 3, 1] with 2 teams gives
            // colors 2 and 0.
            var allTeamsValues = Enumerable.Range(0, 4).Select(i => (TeamValue)(byte)i).ToList();
            allTeamsValues.Shuffle();

            for (int i = 0; i < teamsCount; i++)
            {
                teamsStatistic.Add(MockTeamStatisticDataContract.CreateRandom(allTeamsValues[i]));
            }
            // The cast holds because every entry was built by
            // MockTeamStatisticDataContract.CreateRandom. Those teams start with IsWinner false,
            // so only the picked team is marked a winner.
            var winnerStat = (MockTeamStatisticDataContract)teamsStatistic.GetRandomItemFromList();
            winnerStat.IsWinner = true;

            // Arguments follow the constructor's order. The scenario name comes from a random
            // entry of MockDataProvider.AllScenarios, and the scenario type name is a fixed
            // string.
            return new MockGameStatisticDataContract(
                RandomProvider.GetInt(0, 50),
                RandomProvider.GetInt(0, 10),
                RandomProvider.GetInt(0, 50),
                gameDuration,
                gameStartTime.Add(gameDuration),
                Guid.NewGuid(), gameStartTime,
                RandomProvider.GetInt(0, 100),
                RandomProvider.GetInt(0, 20),
                MockDataProvider.AllScenarios.GetRandomItemFromList().DisplayName,
                "Клубный",
                teamsStatistic,
                gameSession);
        }
    }
}
