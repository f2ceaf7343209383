/*
 * Byte-sized scenario setting enums, plus GameFinishConditionType, whose powers of two combine
 * several finish conditions in one value; for example, GameDuration | FragsTeam is 5.
 */
using System;

namespace ObreFen.Common
{
    public enum ScenarioType : byte
    {
        Common,
        System,
        Strike
    }

    public enum IRSensorModeType : byte
    {
        Breakage,
        Wound
    }

    public enum DamageGlowColor : byte
    {
        TeamColor,
        Red
    }

    [Flags]
    public enum GameFinishConditionType
    {
        GameDuration = 1,
        FragsPlayer = 2,
        FragsTeam = 4,
        PlayerTarget = 8,
        CounterStrike = 16,
        ScenarioCondition = 32,
        FieldDeviceCondition = 64,
        FieldDeviceConditionAll = 128
    }
}
