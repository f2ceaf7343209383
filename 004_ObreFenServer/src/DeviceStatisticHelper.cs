/*
 * Serializes one game's statistics into the binary layout of a historical statistics response for
 * a given player. The two private converters turn each team and each device into keyed
 * CommunicationDataParameters blocks. GetHistStatsBytes then appends them in this order: header,
 * all team blocks, all device blocks, scenario name, team names, then each player's name and role
 * code. Offset fields are first added as zero. Once the byte counts before them are known, they
 * are set to positions counted from the start of the result. Key suffixes (team index, or
 * team*100+device) keep every field distinct in one parameter set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;
using ObreFen.Common.Extensions;
using ObreFen.Data.Database.Enities;

namespace ObreFen.Server
{
    public static class DeviceStatisticHelper
    {
        /// <summary>
        /// Every Idx field is a ushort position, computed by summing the serialized lengths of
        /// everything placed before it, so positions past 65535 wrap.
        /// </summary>
        public static byte[] GetHistStatsBytes(GameStatisticData stats, int playerDbId)
        {
            var result = new CommunicationDataParameters();
            result.Add("GameID", stats.GameId);
            result.Add("StartTime", (stats.GameStartTime).ToIntSecondsForTransfer());

            // The difference is in seconds, and the cast to uint drops the fraction.
            var gameDuration = (stats.GameFinishTime - stats.GameStartTime).TotalSeconds;
            result.Add("GameDuration", (uint) gameDuration);

            result.Add("ScenarioType", (byte)0);
            // Placeholder of final size, set once the scenario name's position is known.
            result.Add("ScenarioNameIdx", (ushort)0);

            result.Add("TeamCount", (byte)stats.TeamsStatistic.Count);

            var parametersList = new List<TeamStatisticHistRequestData>();
            for (var i = 0; i < stats.TeamsStatistic.Count; i++)
            {
                var prms = TeamStatisicToHistRequestData(stats.TeamsStatistic[i], playerDbId, i);
                parametersList.Add(prms);
            }

            // nextIdx starts where the first device block will begin, after the header and every
            // team block. For example, a 20-byte header and 60 bytes of team blocks give 80.
            // Setting offset fields later keeps these lengths, because each field keeps its size.
            var nextIdx = result.ToBytes().Length +
                          parametersList.SelectMany(x => x.TeamParameters.ToBytes()).Count();

            var scenarioNameBytes = stats.ScenarioName.ToBytes1251WithLength();
            var scenarioNameLength = scenarioNameBytes.Length;

            for (var teamIdx = 0; teamIdx < parametersList.Count; teamIdx++)
            {
                var teamPrms = parametersList[teamIdx];

                // Turns the team-relative device offsets into absolute ones. With nextIdx 80 and
                // two 40-byte device blocks, 0 and 40 become 80 and 120.
                for (var i = 0; i < teamPrms.DevicesOffsets.Count; i++)
                {
                    teamPrms.DevicesOffsets[i] = (ushort)(teamPrms.DevicesOffsets[i] + nextIdx);
                }

                // Fills the zeroed PlayersIndexes array, sized at two bytes per device, with the
                // absolute offsets.
                teamPrms.TeamParameters[$"PlayersIndexes{teamPrms.Idx}"].Set(teamPrms.DevicesOffsets.SelectMany(x => x.ToBytes()).ToArray());

                result.Add(teamPrms.TeamParameters.GetParameters());

                // devicesCount is a byte count; adding it moves past this team's device blocks, so
                // the next team's offsets start after them (80 + 80 = 160 in the example).
                var devicesCount = teamPrms.DeviceParameters.SelectMany(x => x.DeviceParameters.ToBytes()).Count();
                nextIdx += devicesCount;
            }

            // Device blocks are appended in the same team and device order that was used to
            // compute their offsets.
            for (var teamIdx = 0; teamIdx < parametersList.Count; teamIdx++)
            {
                var teamPrms = parametersList[teamIdx];
                for (var deviceIdx = 0; deviceIdx < teamPrms.DeviceParameters.Count; deviceIdx++)
                {
                    var deviceprms = teamPrms.DeviceParameters[deviceIdx];

                    result.Add(deviceprms.DeviceParameters.GetParameters());
                }
            }

            // From here on nextIdx is the position of the next appended string, and each string
            // advances it by the full length of its ToBytes1251WithLength bytes.
            result.Set("ScenarioNameIdx", (ushort)nextIdx);
            result.Add("ScenarioName", scenarioNameBytes);
            nextIdx += scenarioNameLength;

            for (var teamIdx = 0; teamIdx < parametersList.Count; teamIdx++)
            {
                var teamPrms = parametersList[teamIdx];
                // Patches the TeamNameIdx field that the team block added to result.
                result.Set($"TeamNameIdx{teamPrms.Idx}", (ushort)nextIdx);
                result.Add($"TeamName{teamPrms.Idx}", teamPrms.TeamNameBytes);
                nextIdx += teamPrms.TeamNameBytes.Length;
            }

            // Each device gets its name followed by its role code. strNextIdx runs ahead of
            // nextIdx by the name length, so it points at the role code. For example, at 300 with
            // a 6-byte name, the name index is 300 and the role index is 306, and both counters
            // then end at 306 plus the role length.
            var strNextIdx = nextIdx;
            for (var teamIdx = 0; teamIdx < parametersList.Count; teamIdx++)
            {
                var teamPrms = parametersList[teamIdx];
                for (var deviceIdx = 0; deviceIdx < teamPrms.DeviceParameters.Count; deviceIdx++)
                {
                    // Same suffix the device converter used for its keys: team 2, device 0 gives
                    // 200.
                    var idx = teamPrms.Idx * 100 + deviceIdx;

                    var deviceprms = teamPrms.DeviceParameters[deviceIdx];

                    strNextIdx += deviceprms.PlayerNickNameBytes.Length;
                    result.Set($"PlayerNameIdx{idx}", (ushort)nextIdx);
                    result.Add($"PlayerName{idx}", deviceprms.PlayerNickNameBytes);

                    result.Set($"PlayerRoleCodeIdx{idx}", (ushort)strNextIdx);
                    result.Add($"PlayerRoleCodeName{idx}", deviceprms.PlayerRoleCodeBytes);

                    nextIdx += deviceprms.PlayerNickNameBytes.Length + deviceprms.PlayerRoleCodeBytes.Length;
                    strNextIdx += deviceprms.PlayerRoleCodeBytes.Length;
                }
            }
            return result.ToBytes();
        }

        /// <summary>
        /// Builds one team's block and its devices' blocks; idx is zero-based and stored as idx +
        /// 1. Device offsets are running sums of the earlier device blocks' lengths within this
        /// team, so blocks of 40 and 45 bytes give 0 and 40.
        /// </summary>
        private static TeamStatisticHistRequestData TeamStatisicToHistRequestData(TeamStatisticData input, int requestedPlayerId, int idx)
        {
            var retItem = new TeamStatisticHistRequestData(idx + 1, input.Name);
            var postFix = retItem.Idx.ToString();

            retItem.TeamParameters.Add($"TeamColor{postFix}", (byte) input.Color);
            // TeamNameIdx and PlayersIndexes are placeholders of final size that GetHistStatsBytes
            // fills in.
            retItem.TeamParameters.Add($"TeamNameIdx{postFix}", (ushort) 0);
            retItem.TeamParameters.Add($"RatePoints{postFix}", input.RatePoints);
            retItem.TeamParameters.Add($"DeathsCount{postFix}", (ushort) input.DeathsCount);
            retItem.TeamParameters.Add($"FragsCount{postFix}", (ushort) input.FragsCount);
            retItem.TeamParameters.Add($"TeammateKillsCount{postFix}", (ushort) input.TeammateKillsCount);
            retItem.TeamParameters.Add($"HitsCount{postFix}", input.HitsCount);
            retItem.TeamParameters.Add($"RevivalsCount{postFix}", (ushort) input.RevivalsCount);
            retItem.TeamParameters.Add($"DeviceCapturingsCount{postFix}", (ushort) input.DeviceCapturingsCount);
            retItem.TeamParameters.Add($"ShotsCount{postFix}", input.ShotsCount);
            retItem.TeamParameters.Add($"WoundsCount{postFix}", (ushort)input.WoundsCount);
            retItem.TeamParameters.Add($"TreatmentsCount{postFix}", (ushort) input.TreatmentsCount);
            retItem.TeamParameters.Add($"PlayersCount{postFix}", (byte) input.DevicesStatistic.Count);
            retItem.TeamParameters.Add($"PlayersIndexes{postFix}", new byte[input.DevicesStatistic.Count * 2]);
            
            var currentDeviceOffset = 0;
            for (var i = 0; i < input.DevicesStatistic.Count; i++)
            {
                var deviceHistParams = DeviceStatisicToHistRequestData(input.DevicesStatistic[i], requestedPlayerId,
                    retItem.Idx * 100 + i);
                retItem.DeviceParameters.Add(deviceHistParams);
                retItem.DevicesOffsets.Add((ushort) currentDeviceOffset);
                currentDeviceOffset += deviceHistParams.DeviceParameters.ToBytes().Length;
            }

            return retItem;
        }

        /// <summary>
        /// Builds one device's block; a null idx gives keys with no suffix. The name comes from the
        /// player record found by the linked player's id, or from the in-game nickname when there
        /// is no link or no record. A role code must name a PlayerRoleType member or Enum.Parse
        /// throws, and no role means Regular.
        /// </summary>
        private static DeviceStatisticHistRequestData DeviceStatisicToHistRequestData(DeviceGameStatisticData input, int requestedPlayerId, int? idx)
        {
            var postFix = idx == null? "": idx.ToString();

            var player = input.Player == null ? null : PlayerData.GetById(input.Player.Id);
            var playerName = player == null? input.PlayerGameNickName : player.NickName;

            var playerRole = input.PlayerRole == null ? null : PlayerRoleData.GetById(input.PlayerRole.Id);
            var playerRoleType = playerRole == null ? PlayerRoleType.Regular : (PlayerRoleType)Enum.Parse(typeof(PlayerRoleType), playerRole.Code);

            var retVal = new DeviceStatisticHistRequestData(playerName, playerRoleType.ToString());
            // A device with no linked player compares null with the id, so it is marked 0.
            var isRequestedPlayer = input.Player?.Id == requestedPlayerId ? (byte) 1 : (byte) 0;

            retVal.DeviceParameters.Add($"IsRequestedPlayer{postFix}", isRequestedPlayer);

            // Placeholders that GetHistStatsBytes sets to the absolute positions of the name and
            // role strings.
            retVal.DeviceParameters.Add($"PlayerNameIdx{postFix}", (ushort)0);
            retVal.DeviceParameters.Add($"PlayerRoleCodeIdx{postFix}", (ushort)0);

            retVal.DeviceParameters.Add($"RatePoints{postFix}", input.RatePoints);
            retVal.DeviceParameters.Add($"DeathsCount{postFix}", (ushort)input.DeathsCount);
            retVal.DeviceParameters.Add($"FragsCount{postFix}", (ushort)input.FragsCount);
            retVal.DeviceParameters.Add($"TeammateKillsCount{postFix}", (ushort)input.TeammateKillsCount);
            retVal.DeviceParameters.Add($"HitsCount{postFix}", (ushort)input.HitsCount);
            retVal.DeviceParameters.Add($"RevivalsCount{postFix}", (ushort)input.RevivalsCount);
            retVal.DeviceParameters.Add($"DeviceCapturingsCount{postFix}", (ushort)input.DeviceCapturingsCount);
            retVal.DeviceParameters.Add($"ShotsCount{postFix}", input.ShotsCount);
            retVal.DeviceParameters.Add($"WoundsCount{postFix}", (ushort)input.WoundsCount);
            retVal.DeviceParameters.Add($"TreatmentsCount{postFix}", (ushort)input.TreatmentsCount);
            retVal.DeviceParameters.Add($"Accuracy{postFix}", (byte)input.Accuracy);

            // Achievement names go through Enum.Parse, so an unknown name throws; each achievement
            // is written as two bytes.
            var serializedAchivements = input.Achievements.Select(x => Enum.Parse(typeof(AchievementType), x)).ToList();
            retVal.DeviceParameters.Add($"AchievementsCount{postFix}", (byte) serializedAchivements.Count());
            retVal.DeviceParameters.Add($"Achievements{postFix}",
                serializedAchivements.SelectMany(x => ((ushort) x).ToBytes()).ToArray());
            
            // Weapon names use TryParse, so unknown names are skipped and left out of the count;
            // each weapon is one byte.
            var serializedWeapons = new List<WeaponType>();
            foreach (var weaponName in input.WeaponsName)
            {
                WeaponType result;
                if (Enum.TryParse(weaponName, out result))
                {
                    serializedWeapons.Add(result);
                }
            }

            retVal.DeviceParameters.Add($"WeaponsCount{postFix}", (byte)serializedWeapons.Count());
            retVal.DeviceParameters.Add($"Weapons{postFix}",
                serializedWeapons.Select(x => (byte)x).ToArray());

            return retVal;
        }
    }

    /// <summary>
    /// Intermediate data for one team: its parameter block, its devices' blocks, their offsets, and
    /// the encoded team name appended after all blocks.
    /// </summary>
    public class TeamStatisticHistRequestData
    {
        public int Idx { get; }

        public byte[] TeamNameBytes { get; }
        public CommunicationDataParameters TeamParameters { get; }
        public List<DeviceStatisticHistRequestData> DeviceParameters { get; }
        /// <summary>
        /// Entries start relative to the team's first device block, and GetHistStatsBytes rewrites
        /// them in place to absolute positions.
        /// </summary>
        public List<ushort> DevicesOffsets { get; }

        public TeamStatisticHistRequestData(int idx, string teamName)
        {
            TeamNameBytes = teamName.ToBytes1251WithLength();

            TeamParameters = new CommunicationDataParameters();
            DeviceParameters = new List<DeviceStatisticHistRequestData>();
            DevicesOffsets = new List<ushort>();

            Idx = idx;
        }
    }

    /// <summary>
    /// One device's parameter block plus the encoded name and role code that are appended near the
    /// end of the response.
    /// </summary>
    public class DeviceStatisticHistRequestData
    {
        public byte[] PlayerNickNameBytes { get; }
        public byte[] PlayerRoleCodeBytes { get; }

        public CommunicationDataParameters DeviceParameters { get; }

        public DeviceStatisticHistRequestData(string playerName, string playerRole)
        {
            PlayerNickNameBytes = playerName.ToBytes1251WithLength();
            PlayerRoleCodeBytes = playerRole.ToBytes1251WithLength();
            DeviceParameters = new CommunicationDataParameters();
        }
    }

}
