/*
 * Mock game session that is running from the moment it is built; Finish ends it by clearing the
 * started flag and stamping the finish time. Create builds one with a random id, started now and
 * with no finish time.
 */
using ObreFen.Common;
using System;

namespace ObreFen.WPF
{
    public class MockGameSessionInfoProvider : IGameSessionInfoProvider
    {
        public MockGameSessionInfoProvider(int gameSessionId, bool gameSessionStarted, DateTime gameSessionStartTime,
            DateTime? gameSessionFinishTime)
        {
            GameSessionId = gameSessionId;
            GameSessionStarted = gameSessionStarted;
            GameSessionStartTime = gameSessionStartTime;
            GameSessionFinishTime = gameSessionFinishTime;
        }

        public int GameSessionId { get; set; }

        public bool GameSessionStarted { get; set; }

        /// <summary>
        /// Recomputed from DateTime.Now and the start time on every read; GameSessionFinishTime is
        /// not used.
        /// </summary>
        public TimeSpan GameSessionDuration => DateTime.Now - GameSessionStartTime;

        public DateTime GameSessionStartTime { get; set; }

        public DateTime? GameSessionFinishTime { get; set; }

        public int PlayersCount => 0;

        public int GamesCount => 0;

        public static MockGameSessionInfoProvider Create() =>
            new MockGameSessionInfoProvider(RandomProvider.GetInt(), true, DateTime.Now, null);

        public void Finish()
        {
            GameSessionStarted = false;
            GameSessionFinishTime = DateTime.Now;
        }
    }
}
