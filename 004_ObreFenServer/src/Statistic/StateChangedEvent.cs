using System;
using ObreFen.Common;

namespace ObreFen.Server.Statistic
{
    /// <summary>
    /// An event built from a device's current state rather than from received data.
    /// </summary>
    class StateChangedEvent : DeviceEvent
    {
        public IDeviceCurrentStateData CurrentState { get; }

        /// <summary>
        /// Passes the current local time and a new 8-byte buffer to the base, then sets EventType
        /// to StateChanged after the base constructor has run.
        /// </summary>
        public StateChangedEvent(
            string playerName, IDeviceCurrentStateData currentState) 
            : base(DateTime.Now, playerName, new ByteBuffer(new byte[8]))
        {
            CurrentState = currentState;
            EventType = DeviceEventType.StateChanged;
        }

        protected override string ToDescription()
        {
            return "Device " + _playerName + " changed state";
        }
    }
}
