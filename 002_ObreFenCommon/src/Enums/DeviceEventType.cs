namespace ObreFen.Common
{
    /// <summary>
    /// Type of a statistic record read from a device: the low nibble of the record's event byte,
    /// so every wire value is below 16. The Logical* and upper-case names are the same events as
    /// the statistics processor and the reading loop call them.
    /// </summary>
    public enum DeviceEventType : byte
    {
        StartGame = 1,
        START = StartGame,
        StopGame = 2,
        FINISH = StopGame,
        GameFinish = StopGame,
        WoundedByEnemy = 3,
        LogicalOpponentWounding = WoundedByEnemy,
        ShotTrigger = 4,
        LogicalShooting = ShotTrigger,
        KilledBySkill = 5,
        LogicalPlayerDeath = KilledBySkill,
        Respawned = 6,
        LogicalPlayerRevive = Respawned,
        Healed = 7,
        LogicalHealing = Healed,
        FieldDevice = 8,
        LogicalDeviceAdditional = FieldDevice,
        Explosion = 9,
        LogicalDeviceExplosion = Explosion,
        LogicalDisconnection = 10,
        /// <summary>Raised by the server itself when a device's current state changes.</summary>
        StateChanged = 15,
        LogicalDeviceStateUpdate = StateChanged
    }

    /// <summary>Why a player was killed (param1 of a KilledBySkill record).</summary>
    public enum KillReasonType : byte
    {
        PointFromPlayer = 0,
        Opponent = PointFromPlayer,
        Bleeding = 1,
        Explosion = 2
    }

    /// <summary>How a player came back (param1 of a Respawned record).</summary>
    public enum RevivalReasonType : byte
    {
        Auto = 0,
        Medic = 1,
        FieldDevice = 2,
        BattleBase = 3
    }

    /// <summary>What restored health (param1 of a Healed record).</summary>
    public enum HealingReasonType : byte
    {
        Regeneration = 0,
        Medic = 1
    }

    /// <summary>Why a device finished its game (param1 of a StopGame record).</summary>
    public enum EndGameReasonType : byte
    {
        TimeOver = 0,
        ServerCommand = 1,
        NoLivesLeft = 2
    }
}
