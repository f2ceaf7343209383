/*
 * Tracks the current game session and what it contains. SubmitStartGame opens a new stored session
 * when none is active and counts each game. SubmitFinishGame collects the players seen in a game
 * into the session totals. FinishCurrentSession stamps and saves the end time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;
using ObreFen.Data.Database.Enities;

namespace ObreFen.Service
{
	public class GameSessionController : IGameSessionInfoProvider
	{
		/// <summary>
		/// Ids of stored players and nicknames of other players seen in this session; both are
		/// reset when a new session is created.
		/// </summary>
		List<int> _sessionDbPlayers = new List<int>();
		List<string> _sessionOtherPlayers = new List<string>();

		public GameSessionStatisticData CurrentGameSession { get; private set; }
		public int GameSessionId => CurrentGameSession?.Id ?? -1;

		public bool GameSessionStarted => CurrentGameSession != null && !CurrentGameSession.IsFinished;
		/// <summary>
		/// Subtraction binds before ??. When a finish time is missing, the current time is used
		/// instead, so an open session reports its elapsed time so far.
		/// </summary>
		public TimeSpan GameSessionDuration => GameSessionFinishTime - GameSessionStartTime ?? TimeSpan.Zero;
		public DateTime GameSessionStartTime => CurrentGameSession?.SessionStartTime ?? DateTime.UtcNow;
		public DateTime? GameSessionFinishTime => CurrentGameSession?.SessionFinishTime ?? DateTime.UtcNow;
		public int PlayersCount { get; private set; }
		public int GamesCount { get; private set; }

		public GameSessionStatisticData SubmitStartGame(IResult gameStartResult, StartGameParameters parameters)
		{
			// Any other result type leaves the session and the game count unchanged.
			if (!(gameStartResult is GameStartResult result))
			{
				return CurrentGameSession;
			}
			// Create session
			if (CurrentGameSession == null || CurrentGameSession.IsFinished)
			{
				CurrentGameSession = new GameSessionStatisticData { SessionStartTime = result.EventHub.StartTime };
				CurrentGameSession.Insert();
				GamesCount = 0;
				PlayersCount = 0;
				_sessionDbPlayers = new List<int>();
				_sessionOtherPlayers = new List<string>();
			}
			GamesCount++;
			return CurrentGameSession;
		}

		public void SubmitFinishGame(IList<IPlayableDeviceContract> devicesInGame)
		{
			// Cast throws once enumerated if a device does not implement IPlayerAssignedDevice.
			var playersInGame = devicesInGame.Cast<IPlayerAssignedDevice>();
			var newDbPlayers = playersInGame.Where(x => x.Player.PlayerDbId.HasValue).Select(x => x.Player.PlayerDbId.Value);
			var newPlayers = playersInGame.Where(x => !x.Player.PlayerDbId.HasValue).Select(x => x.Player.PlayerNickName);
			// Union removes repeats, so a player who is in several games counts once. For example,
			// ids {1,2} then {2,3} with nickname "a" both times gives 3 + 1 = 4 players.
			_sessionDbPlayers = _sessionDbPlayers.Union(newDbPlayers).Distinct().ToList();
			_sessionOtherPlayers = _sessionOtherPlayers.Union(newPlayers).Distinct().ToList();
			PlayersCount = _sessionDbPlayers.Count + _sessionOtherPlayers.Count;
		}

		public void FinishCurrentSession()
		{
			// Does nothing when no session was ever started.
			if (CurrentGameSession != null)
			{
				CurrentGameSession.SessionFinishTime = DateTime.UtcNow;
				CurrentGameSession.Update();
			}
		}
	}
}
