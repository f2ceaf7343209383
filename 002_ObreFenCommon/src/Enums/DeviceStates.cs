namespace ObreFen.Common
{
    /// <summary>
    /// State of a field device as the statistics show it. The second names are the UI's words for
    /// the same states of the bomb (NuclearCase).
    /// </summary>
    public enum FieldDeviceState
    {
        DefaultDeviceState = 0,
        None = DefaultDeviceState,
        CapturableDeviceState = 1,
        CapturedDeviceState = 2,
        DestructingDeviceState = 3,
        DestructedDeviceState = 4,
        Explosion = DestructedDeviceState,
        FlagDeviceState = 5,
        BattleBaseDeviceState = 6,
        NuclearDeviceState = 7,
        Deactivation = NuclearDeviceState,
        Applied = 8,
        NuclearCapturedDeviceState = 9,
        Activation = NuclearCapturedDeviceState,
        Status_OK = 10
    }

    /// <summary>
    /// Connection state of a device (UDP, mobile or Bluetooth LE).
    /// </summary>
    public enum DeviceStateEnum
    {
        None = 0,
        Found,
        Connected,
        Initialize,
        Pending = Initialize,
        Synchronized,
        Ready,
        Started,
        Game = Started,
        Paused,
        Failed,
        Lost,
        Disconnected,
        NotConnected = Disconnected
    }

    public enum DeviceConnectionType
    {
        Wifi = 0,
        Udp = Wifi,
        Bluetooth = 1,
        BLE = Bluetooth,
        Usb = 2
    }
}
