/*
 * Contracts the WPF app shares with the back end: the state of the current game (the lobby
 * provides it; sound conditions read it), the figures a fiscal statistic row and a fiscal total
 * have in common, and the sound setting rows the app hands to the service to save.
 */
using System;

namespace ObreFen.Common
{
    public enum GameStateType
    {
        Started,
        Finished
    }

    public interface IGameStateProvider
    {
        GameStateType GameState { get; }
        TimeSpan GameDuration { get; }
        TimeSpan InitialGameDuration { get; }
        bool IsGameFinished { get; }
        bool HasDevicesUnderControl { get; }
        IGameStateProvider ToFrozenState();
    }

    public interface IGeneralFiscalStatistic
    {
        decimal Cost { get; }
        TimeSpan Duration { get; }
        int EquipmentCount { get; }
        int GamesCount { get; }
        int PlayersCount { get; }
    }

    public interface IEnvironmentSoundEditViewModel
    {
        int? Id { get; }
        int? ScenarioId { get; }
        bool HasChanges { get; }
        string FilePath { get; }
        bool IsOn { get; }
        int Order { get; }
        bool IsBackSound { get; }
        int ConditionTimeValueSeconds { get; }
    }
}
