/*
 * Delegate that binds or unbinds a mobile player to a device by physical address and returns a
 * datagram status.
 */
using ObreFen.Common;
using System.Net.NetworkInformation;

namespace ObreFen.Server
{
    internal delegate DatagramStatus MobilePlayerBindingRequestHandler(PhysicalAddress deviceId, MobileDevice mobilePlayer, MobilePlayerBindingRequestType requestType);

    internal enum MobilePlayerBindingRequestType
    {
        Bind = 0,
        Unbind
    }
}
