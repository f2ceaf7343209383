/*
 * Carries everything needed to start a game. StartGameParameters holds the team mask, duration,
 * start delay, scenario and two arrays: one DeviceStartGameParameter per device and one
 * TeamStartGameParameter per team. Each device entry ties a device's physical address to a player
 * id, team color and role. Each team entry pairs a team color with its name. All types are plain
 * settable holders with no checks, so keeping the team mask, team entries and device team colors
 * consistent is left to the code that builds and reads them.
 */
using System;
using System.Net.NetworkInformation;

namespace ObreFen.Common
{
    /// <summary>
    /// The client data start game parameters for device
    /// </summary>
    public class DeviceStartGameParameter
    {
        /// <summary>
        /// Create an instance of <see cref="DeviceStartGameParameter"/>
        /// </summary>
        /// <param name="deviceId">Device identifier</param>
        /// <param name="playerId">Player identifier</param>
        /// <param name="teamColor">Team color</param>
        /// <param name="playerRole">Player role</param>
        public DeviceStartGameParameter(PhysicalAddress deviceId, ushort playerId, TeamValue teamColor, IPlayerRoleDataContract playerRole)
        {
            // No null check is made; a null deviceId or playerRole is stored and passed on as is.
            DeviceId = deviceId;
            // PlayerId is a ushort, so ids range from 0 to 65535.
            PlayerId = playerId;
            // This color is what links the device to a TeamStartGameParameter entry, since the
            // device entry holds no team name of its own.
            TeamColor = teamColor;
            PlayerRole = playerRole;
        }

        /// <summary>As above, with the device's type and its player's nickname as the lobby shows them.</summary>
        public DeviceStartGameParameter(PhysicalAddress deviceId, ushort playerId, TeamValue teamColor, IPlayerRoleDataContract playerRole, DeviceType deviceType, string playerNickName)
            : this(deviceId, playerId, teamColor, playerRole)
        {
            DeviceType = deviceType;
            PlayerNickName = playerNickName;
        }

        /// <summary>
        /// Identifier of the device that needs to be started
        /// </summary>
        public PhysicalAddress DeviceId { get; set; }

        public DeviceType DeviceType { get; set; }

        public string PlayerNickName { get; set; }

        /// <summary>
        /// Player identifier that associated with a device that will be started
        /// </summary>
        public ushort PlayerId { get; set; }

        /// <summary>
        /// Team color
        /// </summary>
        public TeamValue TeamColor { get; set; }

        /// <summary>
        /// Player role
        /// </summary>
        public IPlayerRoleDataContract PlayerRole { get; set; }
    }


    /// <summary>
    /// Class is a string, which is displayed on tags during start of the game
    /// </summary>
    public class TeamStartGameParameter
    {
        /// <summary>
        /// Create <see cref="TeamStartGameParameter"/> instance
        /// </summary>
        /// <param name="teamColor">Team color</param>
        /// <param name="teamName">Team name</param>
        public TeamStartGameParameter(TeamValue teamColor, string teamName)
        {
            // Nothing prevents two team entries from sharing one TeamColor or having an empty
            // name.
            TeamName = teamName;
            TeamColor = teamColor;
        }

        /// <summary>
        /// The team name
        /// </summary>
        public string TeamName { get; set; }

        /// <summary>
        /// Team color
        /// </summary>
        public TeamValue TeamColor { get; set; }
    }


    /// <summary>
    /// Class provide wrap of required and additional parameters to start game
    /// </summary>
    public class StartGameParameters
    {
        /// <summary>
        /// Create instance of <see cref="StartGameParameters"/>
        /// </summary>
        public StartGameParameters
        (
            TeamMask teamMask, 
            TimeSpan gameDuration, 
            TimeSpan gameDelay, 
            IScenarioDataContract scenario, 
            DeviceStartGameParameter[] deviceStartParameters, 
            TeamStartGameParameter[] teamStartParameters
        )
        {
            // Both arrays are kept by reference, not copied, so changes the caller makes to them
            // afterwards are seen through these properties.
            TeamMask              = teamMask;
            GameDuration          = gameDuration;
            // GameDelay and GameDuration are separate values; neither is checked against zero or
            // negative spans here.
            GameDelay             = gameDelay;
            Scenario              = scenario;
            DeviceStartParameters = deviceStartParameters;
            TeamStartParameters   = teamStartParameters;
        }

        /// <summary>
        /// Mask of the participating teams.
        /// </summary>
        public TeamMask TeamMask { get; set; }

        /// <summary>
        /// Duration of the game.
        /// </summary>
        public TimeSpan GameDuration { get; set; }

        /// <summary>
        /// Delay until the game starts
        /// </summary>
        public TimeSpan GameDelay { get; set; }

        /// <summary>
        /// Scenario data contract
        /// </summary>
        public IScenarioDataContract Scenario { get; set; }

        /// <summary>
        /// The per device data.
        /// </summary>
        public DeviceStartGameParameter[] DeviceStartParameters { get; set; }

        /// <summary>
        /// Collection containing team description
        /// </summary>
        public TeamStartGameParameter[] TeamStartParameters { get; set; }
    }
}
