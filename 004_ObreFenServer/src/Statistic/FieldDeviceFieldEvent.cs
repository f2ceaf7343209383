using ObreFen.Common;
using System;
using DeviceEventType = ObreFen.Common.DeviceEventType;

namespace ObreFen.Server.Statistic
{
    /// <summary>
    /// Exposes the base event's raw parameters under field-device meanings: the first as a team,
    /// the second as an action code and the third as a player id.
    /// </summary>
    class FieldDeviceFieldEvent : DeviceEvent
    {
        public FieldDeviceFieldEvent(DateTime gameStartTime, string playerName, ByteBuffer buff)
            : base(gameStartTime, playerName, buff)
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
            // Action code 0 is described as a capture; any other value is described as a set.
            var action = ActionType == 0 ? "capture" : "set";
            return $"Team {Team} {action} device {_playerName}";
        }
    }
}
