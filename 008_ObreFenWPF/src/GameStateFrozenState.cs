/*
 * Holds a fixed set of game state values, assigned once in the constructor and exposed through
 * get-only properties of IGameStateProvider.
 */
using System;
using ObreFen.Common;

namespace ObreFen.WPF;

public class GameStateFrozenState : IGameStateProvider
{
    public GameStateFrozenState(GameStateType gameState, TimeSpan gameDuration, TimeSpan initialGameDuration,
        bool isGameFinished, bool hasDevicesUnderControl)
    {
        GameState = gameState;
        GameDuration = gameDuration;
        InitialGameDuration = initialGameDuration;
        IsGameFinished = isGameFinished;
        HasDevicesUnderControl = hasDevicesUnderControl;
    }

    public GameStateType GameState { get; }
    public TimeSpan GameDuration { get; }
    public TimeSpan InitialGameDuration { get; }
    public bool IsGameFinished { get; }
    public bool HasDevicesUnderControl { get; }

    /// <summary>
    /// Returns the same instance, because none of its values can change after construction.
    /// </summary>
    public IGameStateProvider ToFrozenState() => this;
}
