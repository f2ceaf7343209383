/*
 * Gives a full read-only view of one stored game record, with its score settings, rules and team
 * results. Scalar values are read from the record on each access. Team colours are parsed once in
 * the constructor. A session contract is attached so the game can refer back to its session. Team
 * statistics are built only when first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;
using ObreFen.Data.Database.Enities;

namespace ObreFen.Service
{
	public class GameStatisticDataContract : IGameStatisticDataContract
	{
		readonly GameStatisticData _gameStatistic;
		readonly FileLog _log;

		public GameStatisticDataContract(GameStatisticData gameStatistic, FileLog log, GameSessionStatisticDataContract gameSession = null)
		{
			_gameStatistic = gameStatistic;
			_log = log;
			// Stored colour names are parsed right away because of ToArray. An unknown name makes
			// Enum.Parse throw during construction.
			TeamsColors = gameStatistic.TeamsColors.Select(x => Enum.Parse(typeof(TeamValue), x)).Cast<TeamValue>().ToArray();
			// Without a parent session, a new session contract is built with an empty game list.
			// That contract's GameStatistics is therefore empty and does not create more game
			// contracts.
			GameSession = gameSession ?? new GameSessionStatisticDataContract(gameStatistic.GameSession, new List<GameStatisticData>(), log);
		}

		public int Id => _gameStatistic.Id;
		public Guid GameId => _gameStatistic.GameId;
		public bool IsOffline => _gameStatistic.IsOffline;
		public string ScenarioName => _gameStatistic.ScenarioName;
		/// <summary>
		/// Exposes the stored ScenarioType string under a different name.
		/// </summary>
		public string ScenarioTypeName => _gameStatistic.ScenarioType;
		public string TournamentName => _gameStatistic.TournamentName;
		public TimeSpan GameDuration => _gameStatistic.GameDuration;

		public DateTime? GameFinishTime => _gameStatistic.GameFinishTime;
		public DateTime GameStartTime => _gameStatistic.GameStartTime;
		public bool IsCustomScenario => _gameStatistic.IsCustomScenario;
		public int DeathPoints => _gameStatistic.DeathPoints;
		public int FragPoints => _gameStatistic.FragPoints;
		public int HitPoints => _gameStatistic.HitPoints;
		public int KillTeammatePoints => _gameStatistic.KillTeammatePoints;
		public int RevivePoints => _gameStatistic.RevivePoints;
		public int FlagSetPoints => _gameStatistic.FlagSetPoints;
		public int DeviceCapturingPoints => _gameStatistic.DeviceCapturingPoints;
		public int DeviceDestroyPoints => _gameStatistic.DeviceDestroyPoints;
		public int DeviceKeepingPoints => _gameStatistic.DeviceKeepingPoints;
		public int DeviceExplosionPoints => _gameStatistic.DeviceExplosionPoints;
		public GameFinishConditionType GameFinishCondition => _gameStatistic.GameFinishCondition;
		public bool FriendlyFireMode => _gameStatistic.FriendlyFireMode;
		public bool VampireMode => _gameStatistic.VampireMode;
		public IRSensorModeType IRSensorMode => _gameStatistic.IRSensorMode;
		public byte BackgroundBrightness => _gameStatistic.BackgroundBrightness;
		public DamageGlowColor DamageGlowColor => _gameStatistic.DamageGlowColor;
		public bool RestoreCatridgesOnRespawn => _gameStatistic.RestoreCatridgesOnRespawn;
		public bool HasFieldDevices => _gameStatistic.HasFieldDevices;
		public DateTime? LastGameServerExportTime => _gameStatistic.LastGameServerExportTime;
		public TeamValue[] TeamsColors { get; }
		public TeamValue LeaderTeamColor => _gameStatistic.LeaderTeamColor;
		public int TeamsCount => _gameStatistic.TeamsCount;
		public int PlayersCount => _gameStatistic.PlayersCount;

		IEnumerable<ITeamStatisticDataContract> _teamsStatistic;
		/// <summary>
		/// Built on the first read as a list of team contracts, each given the same log, and then
		/// cached.
		/// </summary>
		public IEnumerable<ITeamStatisticDataContract> TeamsStatistic => _teamsStatistic ?? (_teamsStatistic = _gameStatistic.TeamsStatistic.Select(x => new TeamStatisticDataContract(x, _log)).ToList());
		public IGameSessionStatisticDataContract GameSession { get; }
	}
}
