/*
 * Builds a "deactivated" feed entry for a device deactivation event, but only when the device is
 * of the nuclear-case physical type; otherwise it returns null.
 */
using ObreFen.Common;
using ObreFen.WPF.ViewModel;

namespace ObreFen.WPF.Common
{
    internal class BombDeactivationGameEventFeedDataBuilder : IDeviceEventFeedDataBuilder
    {
        public DeviceEventFeedData BuildIfApplicable(IDeviceStatisticUpdateContract update, IDeviceStatisticProvider deviceStats)
        {
            if (!deviceStats.DeviceType.IsOfPhysicalType(DeviceType.NuclearCase) || update.EventType != GameEventType.DeviceDeactivation)
            {
                return null;
            }

            // The initiator comes from the update's player side; recipient and weapon stay unset.
            return new DeviceEventFeedData
                   {
                       InitiatorName       = update.PlayerName,
                       InitiatorTeamColor  = update.PlayerTeamColor,
                       InitiatorDeviceType = deviceStats.DeviceType,
                       ActionDescription   = "deactivated",
                       EventType           = update.EventType,
                   };
        }
    }
}
