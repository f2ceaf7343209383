/*
 * Exposes a device event's three inherited parameters as team, action code and player id, and
 * turns them into a one-line description.
 */
using ObreFen.Common;
using System;

namespace ObreFen.Server.Statistic
{
    class AdditionalDeviceEvent : DeviceEvent
    {
        public AdditionalDeviceEvent(DateTime gameStartTime, string playerName, ByteBuffer buff) : base(gameStartTime, playerName, buff)
        {
        }

        public TeamValue Team
        {
            get { return (TeamValue)_eventParam0; }
        }

        public byte ActionType
        {
            get { return _eventParam1; }
        }

        public ushort PlayerId
        {
            get { return _eventParam2; }
        }

        protected override string ToDescription()
        {
            // Only action code 0 reads as capture; any other byte value, such as 1 or 255, reads
            // as set.
            var action = ActionType == 0 ? "capture" : "set";
            return string.Format("Team {0} {1} device {2}", Team, action, _playerName);
        }
    }
}
