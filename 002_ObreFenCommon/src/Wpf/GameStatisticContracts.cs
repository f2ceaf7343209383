/*
 * What the WPF app reads of a running game: any statistic update (device updates are the ones
 * the event hub sends), the scenario settings the game runs with (read from the scenario's
 * parameters, a role's where the scenario has none, as little-endian numbers of their byte
 * length; the event feed is always on), and the figures teams and devices are ranked by.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static ObreFen.Common.ParametersIdentity;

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

    public static class GameScenarioDetailsExtension
    {
        extension(IGameEventHub hub)
        {
            public IGameScenarioDetailsData ScenarioDetails => new GameScenarioDetailsData(hub.Scenario);
        }

        /// <summary>A scenario parameter's value as T, or the default when the scenario and its roles lack it.</summary>
        public static T GetScenarioParameter<T>(this IScenarioDataContract scenario, Parameters parameter, T defaultValue)
        {
            var source = scenario[(uint)parameter] ?? scenario.Roles?.Select(x => x[(uint)parameter]).FirstOrDefault(x => x != null);
            if (source is IParameterContract<T> typed)
                return typed.Value;
            var bytes = source?.ToBytes();
            if (bytes == null || bytes.Length == 0)
                return defaultValue;
            long value = bytes.Length == 1 ? bytes[0] : bytes.Length == 2 ? BitConverter.ToInt16(bytes, 0) : BitConverter.ToInt32(bytes, 0);
            var type = typeof(T).IsEnum ? Enum.GetUnderlyingType(typeof(T)) : typeof(T);
            var converted = Convert.ChangeType(value, type);
            return typeof(T).IsEnum ? (T)Enum.ToObject(typeof(T), converted) : (T)converted;
        }

        private class GameScenarioDetailsData : IGameScenarioDetailsData
        {
            public GameScenarioDetailsData(IScenarioDataContract scenario)
            {
                EventsPoints = scenario.GetScenarioEventPoint();
                GameFinishCondition = scenario.GetScenarioParameter(Parameters.GameFinishConditionType, GameFinishConditionType.GameDuration);
                ScenarioName = scenario.DisplayName;
                ScenarioTypeName = scenario.GetScenarioParameter(Parameters.ScenarioType, ScenarioType.Common).ToString();
                VampireMode = scenario.GetScenarioParameter(Parameters.VampireMode, false);
                FriendlyFireMode = scenario.GetScenarioParameter(Parameters.FriendlyFire, false);
                IRSensorMode = scenario.GetScenarioParameter(Parameters.IRSensorMode, IRSensorModeType.Breakage);
                BackgroundBrightness = scenario.GetScenarioParameter(Parameters.BackgroundBrightness, (byte)0);
                DamageGlowColor = scenario.GetScenarioParameter(Parameters.DamagedGlowColor, DamageGlowColor.TeamColor);
                RestoreCatridgesOnRespawn = scenario.GetScenarioParameter(Parameters.RestoreCartridgesOnRevive, false);
                IsCustomScenario = !scenario.IsSystem;
            }

            public Dictionary<GameEventType, int> EventsPoints { get; }
            public GameFinishConditionType GameFinishCondition { get; }
            public string ScenarioName { get; }
            public string ScenarioTypeName { get; }
            public bool VampireMode { get; }
            public bool FriendlyFireMode { get; }
            public IRSensorModeType IRSensorMode { get; }
            public byte BackgroundBrightness { get; }
            public DamageGlowColor DamageGlowColor { get; }
            public bool RestoreCatridgesOnRespawn { get; }
            public bool IsCustomScenario { get; }
            public bool IsFeedEnabled => true;
        }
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
