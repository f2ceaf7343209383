/*
 * Builds an "activated" feed entry when a nuclear-case device reports a capturing event; any other
 * device type or event returns null.
 */
using ObreFen.Common;
using ObreFen.WPF.ViewModel;

namespace ObreFen.WPF.Common
{
    internal class BombActivationGameEventFeedDataBuilder : IDeviceEventFeedDataBuilder
    {
        public DeviceEventFeedData BuildIfApplicable(IDeviceStatisticUpdateContract update, IDeviceStatisticProvider deviceStats)
        {
            if (!deviceStats.DeviceType.IsOfPhysicalType(DeviceType.NuclearCase) || update.EventType != GameEventType.DeviceCapturing)
            {
                return null;
            }

            // The initiator is taken from the update's opponent fields, not its player fields, and
            // no recipient or weapon is set.
            return new DeviceEventFeedData
                   {
                       InitiatorName       = update.OpponentName,
                       InitiatorTeamColor  = update.OpponentTeamColor,
                       InitiatorDeviceType = deviceStats.DeviceType,
                       ActionDescription   = "activated",
                       EventType           = update.EventType,
                   };
        }
    }
}
