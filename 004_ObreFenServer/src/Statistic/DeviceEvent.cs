/*
 * Decodes one binary device event record from a ByteBuffer into a typed event object. CreateEvent
 * takes the low four bits of a leading byte to pick the subclass. The shared base constructor then
 * reads the fixed record fields, which each subclass reinterprets as team, reason, count or player
 * ID.
 */
using System;
using System.Linq;
using ObreFen.Common;

namespace ObreFen.Server.Statistic
{
    /// <summary>
    /// Base for all device events; subclasses supply only ToDescription and typed views of the
    /// three parameters.
    /// </summary>
    abstract class DeviceEvent : IDeviceEvent
    {
        protected readonly byte[] _source;
        protected readonly byte _eventParam0;
        protected readonly byte _eventParam1;
        protected readonly UInt16 _eventParam2;
        protected readonly string _playerName;

        /// <summary>
        /// Reads 16 bytes in order: an 8-byte source, a type byte, a one-byte parameter 1, a UInt16
        /// parameter 2 and a UInt32 millisecond offset. The type byte's low nibble is the event
        /// type and its high nibble is parameter 0 (range 0–15), so 0x35 gives type 5 and parameter
        /// 0 equal to 3.
        /// </summary>
        protected DeviceEvent(DateTime gameStartTime, string playerName, ByteBuffer buff)
        {
            var source = buff.ReadBytes(8);
            var eventTypeByte = buff.GetByte();
            EventType = (DeviceEventType)(0x0F & eventTypeByte);
            _eventParam0 = (byte)((0xF0 & eventTypeByte) >> 4);
            _eventParam1 = buff.GetByte();
            _eventParam2 = buff.GetUInt16();
            Time = TimeSpan.FromMilliseconds(buff.GetUInt32());
            _playerName = playerName;
            _source = source;
        }

        public TimeSpan Time { get; }
        /// <summary>
        /// Shows only the hours field, so 3723456 ms displays as 01:02:03.456.
        /// </summary>
        public string TimeDisplay => Time.ToString(@"hh\:mm\:ss\.fff");
        public DeviceEventType EventType { get; protected set; }
        /// <summary>
        /// Rebuilt from the subclass on every read.
        /// </summary>
        public string Description => ToDescription();
        public byte EventParam0 => _eventParam0;
        public byte EventParam1 => _eventParam1;
        public ushort EventParam2 => _eventParam2;

        protected abstract string ToDescription();
        public override string ToString()
        {
            return $"{Time} {EventType} >> {ToDescription()}";
        }

        public static IDeviceEvent CreateEvent(DeviceType sourceType, DateTime gameStartTime, string playerName, ByteBuffer buff)
        {
            // Only the low nibble of this byte chooses the subclass; the high nibble is ignored
            // here.
            var eventTypeByte = buff.ReadBytes(1).First();
            var eventType = (DeviceEventType)(0x0F & eventTypeByte);
            

            switch (eventType)
            {
                case DeviceEventType.StartGame: return new StartGameDeviceEvent(gameStartTime, playerName, buff);
                case DeviceEventType.StopGame: return new EndGameDeviceEvent(gameStartTime, playerName, buff);
                case DeviceEventType.WoundedByEnemy: return new WoundingDeviceEvent(gameStartTime, playerName, buff);
                case DeviceEventType.ShotTrigger: return new ShootingDeviceEvent(gameStartTime, playerName, buff);
                case DeviceEventType.KilledBySkill: return new KillingDeviceEvent(gameStartTime, playerName, buff);
                case DeviceEventType.Respawned: return new RevivingDeviceEvent(gameStartTime, playerName, buff);
                case DeviceEventType.Healed: return new HealingDeviceEvent(gameStartTime, playerName, buff);
                // The same event type maps to two classes depending on whether the reporting
                // device is physically a field device; the cast gives both branches a common type.
                case DeviceEventType.FieldDevice: return sourceType.IsOfPhysicalType(DeviceType.FieldDevice) ?
                        (IDeviceEvent)new FieldDeviceFieldEvent(gameStartTime, playerName, buff):
                        new FieldDeviceComplexEvent(gameStartTime, playerName, buff);
                case DeviceEventType.Explosion: return new ExplosionDeviceEvent(gameStartTime, playerName, buff);

                // Unknown types abort with a hex dump of the whole buffer for diagnosis.
                default: throw new InvalidOperationException($"Invalid event type {eventType}: {buff.GetData().ToHexString(" ")}");
            }
        }

        /// <summary>
        /// Appends the raw 8 source bytes in hex to the ToString text.
        /// </summary>
        public string GetDebugData()
        {
            return $"{this} {_source.ToHexString(" ")}";
        }
    }
}
