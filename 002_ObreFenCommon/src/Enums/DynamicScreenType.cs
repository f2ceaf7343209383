namespace ObreFen.Common.Enums
{
    /// <summary>Window the results stream is shown in: a full big screen or a transparent overlay.</summary>
    public enum DynamicScreenType
    {
        BigScreen,
        Transparent
    }
}
