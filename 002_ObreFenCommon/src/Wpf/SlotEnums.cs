/*
 * How the WPF app sorts a device's slots: the role a slot plays (LogicalSlotType), the sub type a
 * sensor master or additional device reports (a byte on the wire), what an operation across slots
 * needs (SlotActionType), and where a device model's parameters come from (ParametersSourceType).
 */
namespace ObreFen.Common
{
    public enum LogicalSlotType
    {
        Unknown,
        Master,
        Weapon,
        Sensor,
        Player,
        FieldDevice,
        AdditionalDevice,
        CommunicationDevice
    }

    public enum MasterType : byte
    {
        Head,
        Vest
    }

    public enum AdditionalDeviceType : byte
    {
        Head,
        Vest
    }

    /// <summary>General copies parameters between matching slots; FirmwareUpdate also needs the same version and hardware.</summary>
    public enum SlotActionType
    {
        General,
        FirmwareUpdate
    }

    /// <summary>None: a device without parameters of its own; Local: read from the device; Network: the network bonuses.</summary>
    public enum ParametersSourceType
    {
        None,
        Local,
        Network
    }
}
