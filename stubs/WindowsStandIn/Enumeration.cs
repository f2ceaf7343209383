// Stand-in for Windows.Devices.Enumeration (WinRT): the device watcher ObreFen.Ble creates and never starts,
// and the access status GATT services answer with. Also opens Windows.Devices.Bluetooth.Rfcomm, which
// ObreFen.Ble imports but does not use.
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceAccessStatus
    {
        Allowed = 1
    }

    public sealed class DeviceInformation
    {
        public static DeviceWatcher CreateWatcher() => new DeviceWatcher();
    }

    public sealed class DeviceInformationUpdate
    {
    }

    public sealed class DeviceWatcher
    {
        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
    }
}

namespace Windows.Devices.Bluetooth.Rfcomm
{
    internal static class NamespaceMarker
    {
    }
}
