namespace ObreFen.Common
{
    /// <summary>
    /// Player role; stored in the database by name (role Code).
    /// </summary>
    public enum PlayerRoleType
    {
        Sniper,
        StormTrooper,
        Scout,
        MachineGunner,
        Commander,
        Engineer,
        Medic,
        Default,
        Regular,
        Target
    }

    /// <summary>
    /// Player gender as stored in PlayerData.Gender (0..2).
    /// </summary>
    public enum GenderType
    {
        Undefined,
        Male,
        Female
    }
}
