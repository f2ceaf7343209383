using System;

namespace ObreFen.Common
{
    /// <summary>
    /// Team colour; on the wire a nibble (high half of an event byte), in the database its name.
    /// </summary>
    public enum TeamValue : byte
    {
        Red = 0,
        Blue = 1,
        Green = 2,
        Yellow = 3,
        Magenta = 4,
        Cyan = 5,
        White = 6,
        Common = White,
        NeutralBomb = 7,
        Choose = 13,
        Unknown = 14,
        None = 15,
        NONE = None,
        NoTeam = None
    }

    /// <summary>
    /// Set of teams, one bit per <see cref="TeamValue"/>.
    /// </summary>
    [Flags]
    public enum TeamMask : byte
    {
        None = 0,
        Red = 1 << (int)TeamValue.Red,
        Blue = 1 << (int)TeamValue.Blue,
        Green = 1 << (int)TeamValue.Green,
        Yellow = 1 << (int)TeamValue.Yellow,
        Magenta = 1 << (int)TeamValue.Magenta,
        Cyan = 1 << (int)TeamValue.Cyan
    }
}
