/*
 * What the WPF app reads of a running game: any statistic update (device updates are the ones
 * the event hub sends), the scenario settings the game runs with, and the figures teams and
 * devices are ranked by.
 */
using System.Collections.Generic;

namespace ObreFen.Common
{
    public interface IStatisticUpdateContract
    {
        bool IsDeviceUpdate { get; }
    }

    /// <summary>The scenario settings of a running game, as its statistics show them.</summary>
    public interface IGameScenarioDetailsData
    {
        Dictionary<GameEventType, int> EventsPoints { get; }
        GameFinishConditionType GameFinishCondition { get; }
        string ScenarioName { get; }
        string ScenarioTypeName { get; }
        bool VampireMode { get; }
        bool FriendlyFireMode { get; }
        IRSensorModeType IRSensorMode { get; }
        byte BackgroundBrightness { get; }
        DamageGlowColor DamageGlowColor { get; }
        bool RestoreCatridgesOnRespawn { get; }
        bool IsCustomScenario { get; }
        bool IsFeedEnabled { get; }
    }

    public interface IGameItemStatisticDataContract
    {
        int RatePoints { get; }
        decimal Accuracy { get; }
        ushort DeathsCount { get; }
        ushort FragsCount { get; }
        int HitsCount { get; }
        ushort TreatmentsCount { get; }
        int WoundsCount { get; }
    }

    public enum DeviceStateChangedType
    {
        None
    }
}
