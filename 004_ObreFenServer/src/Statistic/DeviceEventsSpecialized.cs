/*
 * Subclasses of DeviceEvent that give each event type its own meaning for the three shared
 * parameters and render a readable sentence from them. In every class shown, parameter 0 is a
 * team. Where used, parameter 1 is a reason, weapon, damage or device kind, and parameter 2 is a
 * player ID, count, amount or flag. FieldDeviceComplexEvent is the only one that converts a
 * parameter in its constructor.
 */
using System;
using ObreFen.Common;

namespace ObreFen.Server.Statistic
{
    class StartGameDeviceEvent : DeviceEvent
    {
        public StartGameDeviceEvent(DateTime gameStartTime, string playerName, ByteBuffer buff) :
            base(gameStartTime, playerName, buff)
        {
        }

        /// <summary>
        /// The team comes from the high nibble of the type byte, so only values 0–15 can appear.
        /// </summary>
        public TeamValue PlayerTeam => (TeamValue)_eventParam0;
        public ushort PlayerID => _eventParam2;

        protected override string ToDescription()
        {
            return $"{PlayerTeam} Team Player {_playerName} started the game";
        }
    }

    class EndGameDeviceEvent : DeviceEvent
    {
        public EndGameDeviceEvent(DateTime gameStartTime, string playerName, ByteBuffer buff) :
            base(gameStartTime, playerName, buff)
        {
        }
        
        public TeamValue PlayerTeam => (TeamValue)_eventParam0;
        public EndGameReasonType EndReason => (EndGameReasonType)_eventParam1;
        public ushort PlayerID => _eventParam2;

        protected override string ToDescription()
        {
            return $"{PlayerTeam} Team Player {_playerName} finished the game: {EndReason}";
        }
    }

    class WoundingDeviceEvent : DeviceEvent
    {
        public WoundingDeviceEvent(DateTime gameStartTime, string playerName, ByteBuffer buff) :
            base(gameStartTime, playerName, buff)
        {
        }

        /// <summary>
        /// Parameter 0 here names the attacker's team, not the wounded player's.
        /// </summary>
        public TeamValue EnemyTeam => (TeamValue)_eventParam0;
        /// <summary>
        /// A single byte, so damage per event is 0–255.
        /// </summary>
        public byte Damage => _eventParam1;
        public ushort EnemyPlayerID => _eventParam2;

        protected override string ToDescription()
        {
            return $"Player {_playerName} wounded by Team {EnemyTeam} Player {EnemyPlayerID} on {Damage}";
        }
    }

    class ShootingDeviceEvent : DeviceEvent
    {
        public ShootingDeviceEvent(DateTime gameStartTime, string playerName, ByteBuffer buff) :
            base(gameStartTime, playerName, buff)
        {
        }

        public TeamValue PlayerTeam => (TeamValue)_eventParam0;
        public ShotWeaponType Weapon => (ShotWeaponType)_eventParam1;
        /// <summary>
        /// Parameter 2 is a count here, not a player ID, and can reach 65535.
        /// </summary>
        public ushort ShotCount => _eventParam2;

        protected override string ToDescription()
        {
            return $"Player {_playerName} made {ShotCount} shots with {Weapon}";
        }
    }

    class KillingDeviceEvent : DeviceEvent
    {
        public KillingDeviceEvent(DateTime gameStartTime, string playerName, ByteBuffer buff) : 
            base(gameStartTime, playerName, buff)
        {
        }
        
        public TeamValue EnemyTeam => (TeamValue)_eventParam0;
        public KillReasonType KillReason => (KillReasonType)_eventParam1;
        public ushort EnemyPlayerID => _eventParam2;

        protected override string ToDescription()
        {
            // Only a PointFromPlayer kill names the enemy team and player; any other reason is
            // printed by its enum name alone.
            var killBy = KillReason == KillReasonType.PointFromPlayer ? $"enemy Team {EnemyTeam} Player {EnemyPlayerID}" : $"{KillReason}" ;
            return $"Player {_playerName} killed by {killBy}";
        }
    }

    class RevivingDeviceEvent : DeviceEvent
    {
        public RevivingDeviceEvent(DateTime gameStartTime, string playerName, ByteBuffer buff) :
            base(gameStartTime, playerName, buff)
        {
        }
        
        public TeamValue PlayerTeam => (TeamValue)_eventParam0;
        /// <summary>
        /// Parameter 2 is not exposed for revivals.
        /// </summary>
        public RevivalReasonType ReviveReason => (RevivalReasonType)_eventParam1;

        protected override string ToDescription()
        {
            return $"Player {_playerName} revived with {ReviveReason}";
        }
    }

    class HealingDeviceEvent : DeviceEvent
    {
        public HealingDeviceEvent(DateTime gameStartTime, string playerName, ByteBuffer buff) :
            base(gameStartTime, playerName, buff)
        {
        }
        
        public TeamValue PlayerTeam => (TeamValue)_eventParam0;
        public HealingReasonType HealingReason => (HealingReasonType)_eventParam1;
        /// <summary>
        /// The amount restored, taken from parameter 2.
        /// </summary>
        public ushort HealthPoints => _eventParam2;
        protected override string ToDescription()
        {
            return $"Player {_playerName} restored {HealthPoints} with {HealingReason}";
        }
    }

    class FieldDeviceComplexEvent : DeviceEvent
    {
        public FieldDeviceComplexEvent(DateTime gameStartTime, string playerName, ByteBuffer buff) : 
            base(gameStartTime, playerName, buff)
        {
            // Parameter 1 codes the device kind: 0 is Undefined, 1 is DigitalFlag, 2 is
            // NuclearCase, and every other value from 3 through 255 is CapturePoint.
            FieldDeviceType = _eventParam1 == 0 ? DeviceType.Undefined : 
                _eventParam1 == 1 ? DeviceType.DigitalFlag : 
                _eventParam1 == 2 ? DeviceType.NuclearCase : 
                DeviceType.CapturePoint;
        }
        
        public TeamValue FieldDeviceTeam => (TeamValue)_eventParam0;
        public DeviceType FieldDeviceType { get; }
        public ushort StartFinishFlag => _eventParam2;

        protected override string ToDescription()
        {
            // Any non-zero StartFinishFlag reads as finished, so a DigitalFlag event with flag 1
            // ends in "finished action" and flag 0 gives "started action".
            return $"{FieldDeviceTeam} {FieldDeviceType.Name} {(StartFinishFlag == 0 ? "started" : "finished")} action";
        }
    }
}
