namespace ObreFen.Common
{
    /// <summary>
    /// Connection state of a slot: the slot-state parameter masked with 0x3F (1 means the device
    /// is absent).
    /// </summary>
    public enum SlotState : byte
    {
        Unknown = 0,
        None = Unknown,
        DeviceAbsent = 1,
        Disconnected = DeviceAbsent,
        Connected = 2,
        Ready = Connected
    }

    /// <summary>
    /// The slot roles callers look for, as the container type that carries them.
    /// </summary>
    public static class SlotType
    {
        public const ParametersIdentity.SlotContainerType Master = ParametersIdentity.SlotContainerType.RepeaterSlot;
        public const ParametersIdentity.SlotContainerType Weapon = ParametersIdentity.SlotContainerType.ClientSlot;
    }
}
