using System;

namespace ObreFen.Common
{
    /// <summary>
    /// Identifiers of the V11 parameter list: parameter ids, slot container types and parameter
    /// group markers, all u32 on the wire. Slot and group markers lie outside the parameter id
    /// ranges, so a reader can tell what the next u32 starts.
    /// </summary>
    public static class ParametersIdentity
    {
        public enum Parameters : uint
        {
            // device information
            SerialNumber = 0x03000001,
            VersionFirmware = 0x03000002,
            VersionHardware = 0x03000003,
            BatteryLevel = 0x03000004,
            MacAddress = 0x03000005,
            DeviceName = 0x03000006,
            Rssi = 0x03000007,
            SlotState = 0x03000008,
            SlotName = 0x03000009,
            DeviceID = 0x0300000A,
            WeaponType = 0x0300000B,

            // Wi-Fi settings (also the Bluetooth LE characteristic ids)
            WifiSsid = 0x04010002,
            WifiKey = 0x04010003,

            // player and role
            PlayerId = 0x04020001,
            TeamColor = 0x04020002,
            MaximumXP = 0x04020003,
            FriendlyFire = 0x04020004,
            InvulnerabilityDuration = 0x04020005,
            ShockDuration = 0x04020006,
            RegenerationDuration = 0x04020007,
            AutorevivalDuration = 0x04020008,
            BleedingDuration = 0x0402000A,
            VampireMode = 0x0402000B,
            RestoreCartridgesOnRevive = 0x0402000C,
            StartXP = 0x0402000D,
            LivesCount = 0x0402000E,
            TeamMask = 0x0402000F,

            // weapon
            CartridgesCount = 0x04030001,
            BulletsInCartridgeCount = 0x04030002,
            ShotsWithCutterCount = 0x04030003,
            FireRate = 0x04030004,
            BulletDamage = 0x04030005,
            ReloadWeaponDuration = 0x04030006,
            OverheatingValue = 0x04030008,
            GrenadeCount = 0x0403000B,
            GrenadeReloadDuration = 0x0403000C,
            GrenadeDamage = 0x0403000D,
            GrenadeFlyDuration = 0x0403000E,
            IRPowerClosedSpace = 0x04030010,
            IRPowerOpenedSpace = 0x04030011,
            IRSensorMode = 0x04030107,
            ReloadWeaponMode = 0x04030108,
            BreakageDuration = 0x04030109,
            SilencerMode = 0x0403010A,
            MaximumBulletsCount = 0x0403010B,
            MaximumGrenadeCount = 0x0403010C,
            GrenadeLauncherMode = 0x04030201,

            // scenario
            BackgroundBrightness = 0x04040102,
            DamagedGlowColor = 0x04040103,

            // network bonuses
            ArmorBonus = 0x04050001,
            ReloadWeaponBonus = 0x04050002,
            DamageBonus = 0x04050003,
            BulletsBonus = 0x04050004,
            HealthBonus = 0x04050005,

            // field device
            GameType = 0x05000002,
            DevicePlayerId = 0x05020001,
            GamePlayerTeam = 0x05020002,
            GameId = 0x05020003,
            FlagsCount = 0x05020004,
            DisruptionCount = 0x05020005,
            OwnedTime = 0x05020006,
            CaptureTime = 0x05020007,
            BombTimer = 0x05020008,

            // kept by the server only, never written to a device (ids from 0x81000001)
            StatisticRefreshDelay = 0x81000001,
            DeathPoints = 0x81000002,
            FragPoints = 0x81000003,
            KillTeammatePoints = 0x81000004,
            HitPoints = 0x81000005,
            RevivePoints = 0x81000006,
            TeamsCount = 0x81000007,
            ScenarioType = 0x81000008,
            FlagSetPoints = 0x81000009,
            DeviceCapturingPoints = 0x8100000A,
            DeviceDestroyPoints = 0x8100000B,
            DeviceKeepingPoints = 0x8100000C,
            DeviceExplosionPoints = 0x8100000D,
            FragsPlayerCount = 0x81000010,
            FragsTeamCount = 0x81000011,
            GameFinishConditionType = 0x81000012
        }

        public enum SlotContainerType : uint
        {
            UndefinedSlotType = 0xFF000000,
            ClientSlot = 0xFF000001,
            GpioSlot = 0xFF000002,
            RepeaterSlot = 0xFF000003,
            PairSlot = 0xFF000004,
            GsmSlot = 0xFF000005,
            GpsSlot = 0xFF000006,
            OtherSlot = 0xFF000007
        }

        public enum ParametersGroupContainerType : uint
        {
            Undefined = 0,
            None = Undefined,
            Device = 0xFE000001,
            DeviceInfo = 0xFE000002,
            Preset = 0xFE000003,
            IndividualConfiguratution = 0xFE000004,
            PhysicalDevices = 0xFE000006,
            LogicalDevice = 0xFE000007,
            LogicalDevicesCollection = 0xFE000008,
            /// <summary>The per-game-type groups of a field device, one per logical device.</summary>
            Team = LogicalDevicesCollection
        }

        /// <summary>Whether the next u32 (not consumed) starts a slot record.</summary>
        public static bool IsSlot(ByteBuffer buff)
        {
            return PeekMarker(buff, out var value) && Enum.IsDefined(typeof(SlotContainerType), value);
        }

        /// <summary>Whether the next u32 (not consumed) is a parameter group marker.</summary>
        public static bool IsGroup(ByteBuffer buff)
        {
            return PeekMarker(buff, out var value) && value != (uint)ParametersGroupContainerType.Undefined
                && Enum.IsDefined(typeof(ParametersGroupContainerType), value);
        }

        private static bool PeekMarker(ByteBuffer buff, out uint value)
        {
            value = 0;
            if (buff.UnreadLength < 4)
                return false;
            value = BitConverter.ToUInt32(buff.ReadBytes(4), 0);
            return true;
        }
    }

    /// <summary>Ids of the parameters callers read from any slot by a public name.</summary>
    public static class PublicParameterId
    {
        public const uint WeaponType = (uint)ParametersIdentity.Parameters.WeaponType;
    }

    /// <summary>Parameter ids of V10 (legacy) devices.</summary>
    public enum Identity : uint
    {
        SerialNumber = 1,
        VersionFirmware = 2,
        BatteryLevel = 3,
        Rssi = 4,
        SlotState = 5
    }
}
