/*
 * A device event whose description reports that the named device exploded; all parsing of the
 * buffer is left to the base class.
 */
using ObreFen.Common;
using System;

namespace ObreFen.Server.Statistic
{
    class ExplosionDeviceEvent : DeviceEvent
    {
        public ExplosionDeviceEvent(DateTime gameStartTime, string playerName, ByteBuffer buff)
            : base(gameStartTime, playerName, buff)
        {
        }

        protected override string ToDescription()
        {
            return "Device " + _playerName + " exploded";
        }
    }
}
