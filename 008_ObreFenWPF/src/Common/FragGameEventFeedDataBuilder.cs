/*
 * Turns a frag event into a "kill" entry for the event feed. The shooter comes from the update's
 * player fields and the victim from its opponent fields. The weapon and device type come from the
 * device statistics. Any other event type yields null.
 */
using ObreFen.Common;
using ObreFen.WPF.ViewModel;

namespace ObreFen.WPF.Common
{
    internal class FragGameEventFeedDataBuilder : IDeviceEventFeedDataBuilder
    {
        public DeviceEventFeedData BuildIfApplicable(IDeviceStatisticUpdateContract update, IDeviceStatisticProvider deviceStats)
        {
            // The event type is checked first, so deviceStats is never read for non-frag events.
            if (update.EventType != GameEventType.Frag)
            {
                return null;
            }

            return new DeviceEventFeedData
                   {
                       InitiatorName      = update.PlayerName,
                       InitiatorTeamColor = update.PlayerTeamColor,
                       InitiatorWeaponType = deviceStats.WeaponType,
                       InitiatorDeviceType = deviceStats.DeviceType,
                       ActionDescription  = "kill",
                       RecipientName      = update.OpponentName,
                       RecipientTeamColor = update.OpponentTeamColor,
                       EventType          = update.EventType
                   };
        }
    }
}
