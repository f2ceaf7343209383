namespace ObreFen.Common
{
    /// <summary>
    /// In-game achievement; a u16 on the wire to the mobile app, stored in the database by name.
    /// </summary>
    public enum AchievementType : ushort
    {
        DOUBLEKILL,
        TRIPLEKILL,
        QUAKEKILL,
        HOTWHEELS,
        IRON_MAN,
        SOLDIER,
        NEVERBREAK,
        NEED_RELOAD,
        BROKEN_LEG,
        SHARK_EAT_BLOOD,
        REVENGE,
        FLAWLESS_VICTORY,
        TOPPER_OF_JUMPERS,
        MAN_MACHINE,
        LION,
        NOOB,
        FRIENDSHIP,
        Batman,
        EasyTarget,
        Falcon,
        Healthy,
        Hero,
        Invisible,
        Kamikaze,
        Kind,
        MVP,
        OffTheTarget,
        Pacifist,
        Phoenix,
        Pull,
        Rambo,
        Recruit,
        Sniper,
        Unbreakable,
        Warrior,
        OutOfRangePlaceHolder
    }
}
