namespace ObreFen.Data.Database.Enities
{
    /// <summary>
    /// Server-side scenario parameters added after 0x8100000D (UserVersion_13, UserVersion_18).
    /// </summary>
    public enum PrimitiveScenarioParameterCodes : uint
    {
        TEAM2SCORE = 0x8100000E,
        MAXSCORE = 0x8100000F
    }
}
