/*
 * Gives a smaller read-only view of a stored game record, with timing, team summary and export
 * time but no score settings. It parses team colours and attaches a session contract in the same
 * way as the full game contract.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;
using ObreFen.Data.Database.Enities;

namespace ObreFen.Service
{
	public class GameStatisticDataShortContract : IGameStatisticDataShortContract
	{
		readonly GameStatisticData _gameStatistic;
		readonly FileLog _log;

		public GameStatisticDataShortContract(GameStatisticData gameStatistic, FileLog log, GameSessionStatisticDataContract gameSession = null)
		{
			_gameStatistic = gameStatistic;
			_log = log;
			// Parsed eagerly with ToArray, so an unknown colour name throws here in the
			// constructor.
			TeamsColors = gameStatistic.TeamsColors.Select(x => Enum.Parse(typeof(TeamValue), x)).Cast<TeamValue>().ToArray();
			// If no parent session is given, an empty-game session contract is built from the
			// record's own session.
			GameSession = gameSession ?? new GameSessionStatisticDataContract(gameStatistic.GameSession, new List<GameStatisticData>(), _log);
		}

		public int Id => _gameStatistic.Id;
		public Guid GameId => _gameStatistic.GameId;
		public bool IsOffline => _gameStatistic.IsOffline;
		public string ScenarioName => _gameStatistic.ScenarioName;
		public string ScenarioTypeName => _gameStatistic.ScenarioType;
		public TimeSpan GameDuration => _gameStatistic.GameDuration;
		public DateTime? GameFinishTime => _gameStatistic.GameFinishTime;
		public DateTime GameStartTime => _gameStatistic.GameStartTime;
		public bool HasFieldDevices => _gameStatistic.HasFieldDevices;
		public TeamValue[] TeamsColors { get; }
		public TeamValue LeaderTeamColor => _gameStatistic.LeaderTeamColor;
		public int TeamsCount => _gameStatistic.TeamsCount;
		public int PlayersCount => _gameStatistic.PlayersCount;
		public DateTime? LastGameServerExportTime => _gameStatistic.LastGameServerExportTime;
		public IGameSessionStatisticDataContract GameSession { get; }
	}
}
