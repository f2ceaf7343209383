/*
 * Wraps a stored game session together with the games that belong to it. The games are chosen from
 * the supplied list by session id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;
using ObreFen.Data.Database.Enities;

namespace ObreFen.Service
{
	public class GameSessionStatisticDataContract : IGameSessionStatisticDataContract
	{
		readonly GameSessionStatisticData _sessionStatistic;
		readonly FileLog _log;
		public GameSessionStatisticDataContract(GameSessionStatisticData sessionStatistic, IList<GameStatisticData> gamesSource, FileLog log)
		{
			_sessionStatistic = sessionStatistic;
			_log = log;
			// Passes this object to each game contract so the games share this session contract
			// instead of each building its own. Games from other sessions are left out.
			GameStatistics = gamesSource.Where(x => x.GameSession.Id == sessionStatistic.Id).Select(x => new GameStatisticDataContract(x, _log, this)).ToList();
		}

		public int Id => _sessionStatistic.Id;
		public bool IsOffline => _sessionStatistic.IsOffline;
		public DateTime SessionStartTime => _sessionStatistic.SessionStartTime;
		public DateTime? SessionFinishTime => _sessionStatistic.SessionFinishTime;

		public IEnumerable<IGameStatisticDataContract> GameStatistics { get; }
	}
}
