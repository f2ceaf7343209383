/*
 * Defines the shape of one game's statistics as serialized to JSON for file export and for the
 * statistics server: a game record holds settings, point values and a list of teams, and each team
 * holds a list of players. StatisticProvider.GetDataModel fills every value through GetString, so
 * numbers, enums, dates and flags all arrive here as strings. The types are filled only through
 * their constructors, which copy each argument into the matching property. JSON keys are fixed by
 * JsonProperty attributes, and under OptIn nothing else is written.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObreFen.WPF
{
    [JsonObject(MemberSerialization.OptIn)]
    public class GameStaticticData
    {
        /// <summary>
        /// Arguments map one to one, in order, onto the properties. The order must match the call
        /// in GetDataModel: every argument is a string, so a swap would still compile.
        /// </summary>
        public GameStaticticData(
            string clubId,
            string gameId,
            string scenarioName,
            string scenarioType,
            string gameStartTime,
            string gameDuration,
            string friendlyFireMode,
            string iRSensorMode,
            string backgroundBrightness,
            string damageGlowColor,
            string restoreCatridgesOnRespawn,
            string vampireMode,
            string teamsCount,
            string deathPoints,
            string fragPoints,
            string killTeammatePoints,
            string hitPoints,
            string revivePoints,
            string flagSetPoints,
            string deviceCapturedPoints,
            string deviceDestroyPoints,
            string deviceKeepingPoints,
            string gameFinishCondition,
            List<GameStaticticTeamData> teams)
        {
            // Starts empty so the first serialization, which GetStatisticJson hashes, contains an
            // empty identifier. The hash is then stored here and the object is serialized again.
            SecurityIdentifier = string.Empty;
            ClubId = clubId;
            // This is a constant; it is not taken from the game model.
            Generation = "11";
            GameId = gameId;
            ScenarioName = scenarioName;
            ScenarioType = scenarioType;
            GameStartTime = gameStartTime;
            GameDuration = gameDuration;
            FriendlyFireMode = friendlyFireMode;
            IRSensorMode = iRSensorMode;
            BackgroundBrightness = backgroundBrightness;
            DamageGlowColor = damageGlowColor;
            RestoreCatridgesOnRespawn = restoreCatridgesOnRespawn;
            VampireMode = vampireMode;
            TeamsCount = teamsCount;
            DeathPoints = deathPoints;
            FragPoints = fragPoints;
            KillTeammatePoints = killTeammatePoints;
            HitPoints = hitPoints;
            RevivePoints = revivePoints;
            FlagSetPoints = flagSetPoints;
            DeviceCapturedPoints = deviceCapturedPoints;
            DeviceDestroyPoints = deviceDestroyPoints;
            DeviceKeepingPoints = deviceKeepingPoints;
            GameFinishCondition = gameFinishCondition;
            Teams = teams;
        }
        /// <summary>
        /// Holds a 64-character lowercase hex SHA-256 string once GetStatisticJson has run, and an
        /// empty string before that.
        /// </summary>
        [JsonProperty("SecurityIdentifier")]
        public string SecurityIdentifier { get; set; }

        [JsonProperty("ClubId")]
        public string ClubId { get; set; }

        [JsonProperty("Generation")]
        public string Generation { get; set; }

        [JsonProperty("GameId")]
        public string GameId { get; set; }

        [JsonProperty("ScenarioName")]
        public string ScenarioName { get; set; }

        [JsonProperty("ScenarioType")]
        public string ScenarioType { get; set; }

        [JsonProperty("GameStartTime")]
        public string GameStartTime { get; set; }

        [JsonProperty("GameDuration")]
        public string GameDuration { get; set; }

        [JsonProperty("FriendlyFireMode")]
        public string FriendlyFireMode { get; set; }

        [JsonProperty("IRSensorMode")]
        public string IRSensorMode { get; set; }

        [JsonProperty("BackgroundBrightness")]
        public string BackgroundBrightness { get; set; }

        /// <summary>
        /// The JSON key is DamagedGlowColor while the property is DamageGlowColor; anything reading
        /// the JSON sees the key.
        /// </summary>
        [JsonProperty("DamagedGlowColor")]
        public string DamageGlowColor { get; set; }

        [JsonProperty("RestoreCatridgesOnRespawn")]
        public string RestoreCatridgesOnRespawn { get; set; }

        [JsonProperty("VampireMode")]
        public string VampireMode { get; set; }

        /// <summary>
        /// Filled from the count of the team list, so two teams give "2". It is not checked against
        /// Teams.
        /// </summary>
        [JsonProperty("TeamsCount")]
        public string TeamsCount { get; set; }

        [JsonProperty("DeathPoints")]
        public string DeathPoints { get; set; }

        [JsonProperty("FragPoints")]
        public string FragPoints { get; set; }

        [JsonProperty("KillTeammatePoints")]
        public string KillTeammatePoints { get; set; }

        [JsonProperty("HitPoints")]
        public string HitPoints { get; set; }

        [JsonProperty("RevivePoints")]
        public string RevivePoints { get; set; }

        [JsonProperty("FlagSetPoints")]
        public string FlagSetPoints { get; set; }

        [JsonProperty("DeviceCapturedPoints")]
        public string DeviceCapturedPoints { get; set; }

        [JsonProperty("DeviceDestroyPoints")]
        public string DeviceDestroyPoints { get; set; }

        [JsonProperty("DeviceKeepingPoints")]
        public string DeviceKeepingPoints { get; set; }

        [JsonProperty("GameFinishCondition")]
        public string GameFinishCondition { get; set; }

        /// <summary>
        /// Holds the same list object passed to the constructor, so later changes to that list
        /// appear in the JSON.
        /// </summary>
        [JsonProperty("Teams")]
        public List<GameStaticticTeamData> Teams { get; set; }
    }

    /// <summary>
    /// Holds one team's totals plus its players; like the game record, every value is a
    /// preformatted string.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class GameStaticticTeamData
    {
        /// <summary>
        /// Arguments are copied in order onto the properties. GetDataModel passes them by position,
        /// so both sides must stay aligned.
        /// </summary>
        public GameStaticticTeamData(
            string name,
            string color,
            string isWinner,
            string ratePoints,
            string deathsCount,
            string fragsCount,
            string teammateKillsCount,
            string hitsCount,
            string revivalsCount,
            string deviceCapturingsCount,
            string treatmentsCount,
            List<GameStaticticPlayerData> players)
        {
            Name = name;
            Color = color;
            IsWinner = isWinner;
            RatePoints = ratePoints;
            DeathsCount = deathsCount;
            FragsCount = fragsCount;
            TeammateKillsCount = teammateKillsCount;
            HitsCount = hitsCount;
            RevivalsCount = revivalsCount;
            DeviceCapturingsCount = deviceCapturingsCount;
            TreatmentsCount = treatmentsCount;
            Players = players;
        }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Color")]
        public string Color { get; set; }

        /// <summary>
        /// Holds the text GetString produced for the team's IsWinner value, not a JSON boolean.
        /// </summary>
        [JsonProperty("IsWinner")]
        public string IsWinner { get; set; }

        /// <summary>
        /// When the source value is a decimal, GetString has already formatted it with at most two
        /// decimals, so 12.50 arrives as "12.5".
        /// </summary>
        [JsonProperty("RatePoints")]
        public string RatePoints { get; set; }

        [JsonProperty("DeathsCount")]
        public string DeathsCount { get; set; }

        [JsonProperty("FragsCount")]
        public string FragsCount { get; set; }

        [JsonProperty("TeammateKillsCount")]
        public string TeammateKillsCount { get; set; }

        [JsonProperty("HitsCount")]
        public string HitsCount { get; set; }

        [JsonProperty("RevivalsCount")]
        public string RevivalsCount { get; set; }

        [JsonProperty("DeviceCapturingsCount")]
        public string DeviceCapturingsCount { get; set; }

        [JsonProperty("TreatmentsCount")]
        public string TreatmentsCount { get; set; }

        /// <summary>
        /// Holds one GameStaticticPlayerData per device, in the order the team's DevicesStatistic
        /// yields them.
        /// </summary>
        [JsonProperty("Players")]
        public List<GameStaticticPlayerData> Players { get; set; }
    }
}
