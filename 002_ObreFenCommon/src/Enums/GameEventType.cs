namespace ObreFen.Common
{
    /// <summary>
    /// Type of a statistic update and key of the scenario's points table. The values below 16 are
    /// those of <see cref="DeviceEventType"/>, so a device event's type casts to the update it makes.
    /// Names the server, the offline statistics and the UI use for one event share its value.
    /// </summary>
    public enum GameEventType
    {
        START = (int)DeviceEventType.StartGame,
        StartGame = START,
        FINISH = (int)DeviceEventType.StopGame,
        EndGame = FINISH,
        HIT = (int)DeviceEventType.WoundedByEnemy,
        Wounding = HIT,
        SHOT = (int)DeviceEventType.ShotTrigger,
        Shooting = SHOT,
        DEATH = (int)DeviceEventType.KilledBySkill,
        Death = DEATH,
        Deaths = DEATH,
        PlayerDied = DEATH,
        Reviving = (int)DeviceEventType.Respawned,
        LogicalHealing = (int)DeviceEventType.Healed,
        Healing = LogicalHealing,
        TREATMENT = LogicalHealing,
        YouGetMedicines = LogicalHealing,
        AdditionalDevice = (int)DeviceEventType.FieldDevice,
        StateChanged = (int)DeviceEventType.StateChanged,

        /// <summary>The shooter hit an opponent.</summary>
        HitsCountChanged = 16,
        Hit = HitsCountChanged,
        RELOAD = HitsCountChanged,
        DeviceShoted = HitsCountChanged,
        /// <summary>The killer was in the victim's team.</summary>
        FragsCountChanged = 17,
        KillTeammate = FragsCountChanged,
        TEAMMATE_KILL = FragsCountChanged,
        YouTeammateKilling = FragsCountChanged,
        TeammateHit = FragsCountChanged,
        /// <summary>The killer was in another team.</summary>
        EnemiesCountChanged = 18,
        Frag = EnemiesCountChanged,
        KILL = EnemiesCountChanged,
        DeviceHit = EnemiesCountChanged,
        RevivalsCountChanged = 19,
        Revival = RevivalsCountChanged,
        PlayerRevived = RevivalsCountChanged,
        DeviceCapturing = 20,
        DEVICE_CAPTURING = DeviceCapturing,
        YouCapturingFlag = DeviceCapturing,
        /// <summary>A captured field device is being held (keeping reward).</summary>
        DeviceCaptured = 21,
        DeviceKeeping = DeviceCaptured,
        DeviceDestructed = 22,
        DeviceDestroyed = DeviceDestructed,
        DeviceDestroying = DeviceDestructed,
        DeviceExploded = 23,
        DeviceExplosion = DeviceExploded,
        FlagAction = 24,
        FlagSet = FlagAction,
        DeviceSet = FlagAction,
        LogicalDiffuseDevice = 25,
        DeviceDeactivation = LogicalDiffuseDevice,
        DeviceOpponentHit = 26,
        OPPONENT_TREATMENT = 27,
        YouGetRespawnMedicine = OPPONENT_TREATMENT,
        /// <summary>A device changed its team, given in the update's team colour.</summary>
        TeamChanged = DeviceOpponentHit,
        BombActivated = 29,
        BombDeactivated = 30,
        DeathFromExplosion = 31,
        /// <summary>The offline statistic screen's names of the points events.</summary>
        HitTarget = EnemiesCountChanged,
        TargetHit = Deaths,
        TargetRevived = RevivalsCountChanged,
        Revives = 35,
        Penalty = HitsCountChanged,
        PenaltyForTarget = FragsCountChanged,
        UpdateFieldDeviceState = 38,
        Unknown_Player = 39
    }
}
