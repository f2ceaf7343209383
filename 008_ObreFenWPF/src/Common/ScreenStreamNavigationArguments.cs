/*
 * Navigation arguments that carry the game event hub for the stream screen. The constructor sets
 * only the hub, and the other read-only properties hold their type defaults.
 */
using System;
using ObreFen.Common;

namespace ObreFen.WPF.Common
{
    public class ScreenStreamNavigationArguments : NavigationArgumentsBase
    {
        public IGameEventHub GameEventHub { get; }
        public Guid          GameId       { get; }
        public DateTime      GameStartTime { get; }
        public TimeSpan      GameDuration  { get; }

        public ScreenStreamNavigationArguments(IGameEventHub gameEventHub)
        {
            GameEventHub = gameEventHub;
        }
    }
}
