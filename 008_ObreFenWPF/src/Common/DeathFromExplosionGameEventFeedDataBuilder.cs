/*
 * Reports a wounding event on a complex-type device as an "exploded" feed entry, but only when the
 * health points changed reach at least the device's starting HP; otherwise it returns null.
 */
using ObreFen.Common;
using ObreFen.WPF.ViewModel;

namespace ObreFen.WPF.Common
{
    internal class DeathFromExplosionGameEventFeedDataBuilder : IDeviceEventFeedDataBuilder
    {
        public DeviceEventFeedData BuildIfApplicable(IDeviceStatisticUpdateContract update, IDeviceStatisticProvider deviceStats)
        {
            if (!deviceStats.DeviceType.IsOfPhysicalType(DeviceType.Complex) || update.EventType != GameEventType.Wounding)
            {
                return null;
            }

            // A wound smaller than StartHP is ignored: with StartHP 100, a change of 99 returns
            // null, while 100 or 120 builds the entry.
            if (update.HealthPointsChanged < deviceStats.CurrentState.StartHP)
            {
                return null;
            }

            return new DeviceEventFeedData
                   {
                       InitiatorName       = update.PlayerName,
                       InitiatorTeamColor  = update.PlayerTeamColor,
                       InitiatorDeviceType = deviceStats.DeviceType,
                       ActionDescription   = "exploded",
                       EventType           = update.EventType,
                   };
        }
    }
}
