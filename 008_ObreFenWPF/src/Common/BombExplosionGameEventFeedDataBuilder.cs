/*
 * Builds an "exploded" feed entry when a nuclear-case device reports an explosion event, crediting
 * the update's player as initiator; other devices or events give null.
 */
using ObreFen.Common;
using ObreFen.WPF.ViewModel;

namespace ObreFen.WPF.Common
{
    internal class BombExplosionGameEventFeedDataBuilder : IDeviceEventFeedDataBuilder
    {
        public DeviceEventFeedData BuildIfApplicable(IDeviceStatisticUpdateContract update, IDeviceStatisticProvider deviceStats)
        {
            // Both conditions must hold, and the device check short-circuits first, so the event
            // type is only compared for nuclear-case devices.
            if (!deviceStats.DeviceType.IsOfPhysicalType(DeviceType.NuclearCase) || update.EventType != GameEventType.DeviceExplosion)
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
