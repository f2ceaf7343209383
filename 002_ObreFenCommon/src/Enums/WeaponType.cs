namespace ObreFen.Common
{
    /// <summary>
    /// Weapon model; a byte on the wire, stored in the database by name (weapon Code) and number.
    /// </summary>
    public enum WeaponType : byte
    {
        Unknown,
        Predator,
        AssaultRifleRu,
        AssaultRifleEu,
        AssaultRifleUsa,
        Terminator,
        Warrior,
        Ranger,
        Phoenix,
        SubmachineGunRu,
        SubmachineGunWo,
        Pistol,
        Hornet,
        SniperLight,
        SniperMedium,
        SniperLarge,
        MachineGunRu,
        MachineGunWo,
        Shotgun,
        GrenadeLauncher,
        ScenariePassiveBomb,
        Riffle
    }

    public enum WeaponHardwareType
    {
        STM,
        SST,
        Pulsar
    }

    /// <summary>
    /// What a shooting event was fired with (event param1).
    /// </summary>
    public enum ShotWeaponType : byte
    {
        Gun,
        GrenadeLauncher
    }

    public enum ReloadWeaponModeType : byte
    {
        UnusedBullets,
        AllBullets
    }
}
