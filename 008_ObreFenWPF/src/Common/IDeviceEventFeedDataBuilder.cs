/*
 * Builds the event feed entry for one kind of game event, or null when the update or the
 * device does not fit it.
 */
using ObreFen.Common;

namespace ObreFen.WPF.Common
{
    internal interface IDeviceEventFeedDataBuilder
    {
        DeviceEventFeedData BuildIfApplicable(IDeviceStatisticUpdateContract update, IDeviceStatisticProvider deviceStats);
    }
}
