/*
 * Sends a device statistic update to the feed builder registered for its event type and returns
 * the entry that builder produces. IsFeedCompatible lets callers skip updates whose type has no
 * builder. GetFeed returns null for such updates and otherwise passes the update and the
 * statistics provider to BuildIfApplicable.
 */
using System.Collections.Generic;
using ObreFen.Common;
using ObreFen.WPF.ViewModel;

namespace ObreFen.WPF.Common
{
    internal class DeviceEventFeedProcessor
    {
        /// <summary>
        /// There is one builder per event type. Event types not listed here never produce a feed
        /// entry.
        /// </summary>
        private Dictionary<GameEventType, IDeviceEventFeedDataBuilder> _feedBuilders =
           new Dictionary<GameEventType, IDeviceEventFeedDataBuilder>
           {
               { GameEventType.Frag, new FragGameEventFeedDataBuilder() },
               { GameEventType.DeviceCapturing, new BombActivationGameEventFeedDataBuilder() },
               { GameEventType.DeviceDeactivation, new BombDeactivationGameEventFeedDataBuilder() },
               { GameEventType.Wounding, new DeathFromExplosionGameEventFeedDataBuilder() },
               { GameEventType.DeviceExplosion, new BombExplosionGameEventFeedDataBuilder() }
           };

        public bool IsFeedCompatible( IDeviceStatisticUpdateContract update )
        {
            return _feedBuilders.ContainsKey( update.EventType );
        }

        public DeviceEventFeedData GetFeed( IDeviceStatisticUpdateContract update, IDeviceStatisticProvider deviceStats )
        {
            // A type with no registered builder yields null here, so GetFeed returns null instead
            // of throwing KeyNotFoundException.
            IDeviceEventFeedDataBuilder builder = _feedBuilders.ContainsKey( update.EventType ) ? _feedBuilders[update.EventType] : null;
            if ( builder == null )
            {
                return null;
            }

            return builder.BuildIfApplicable( update, deviceStats );
        }
    }
}
