/*
 * Result of a games list request: the first constructor marks success and holds the games, and the
 * second marks failure with a message and no games.
 */
using System.Collections.Generic;
using ObreFen.Common;

namespace ObreFen.Server.Statistic
{
    class GamesListResult : IResult
    {
        public GamesListResult(List<GameStatistic> games, bool canContinue)
        {
            Ok = true;
            Games = games;
        }

        public GamesListResult(string message)
        {
            Ok = false;
            Message = message;
        }

        public List<GameStatistic> Games { get; }
        public bool Ok { get; }

        public string Message { get; }
    }
}
