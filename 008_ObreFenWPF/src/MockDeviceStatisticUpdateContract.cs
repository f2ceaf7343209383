/*
 * Carries one simulated device update to event subscribers. The short constructor is used for
 * StartGame and Revives, and the long one for combat and field-device updates.
 */
using ObreFen.Common;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace ObreFen.WPF
{
    public class MockDeviceStatisticUpdateContract : IDeviceStatisticUpdateContract
    {
        /// <summary>
        /// Sets only device, event type and player. Every counter stays zero, names and
        /// achievements stay null, and FieldState is null.
        /// </summary>
        public MockDeviceStatisticUpdateContract(PhysicalAddress deviceId, GameEventType eventType, ushort playerId)
        {
            DeviceId = deviceId;
            EventType = eventType;
            PlayerId = playerId;
        }

        /// <summary>
        /// fieldState defaults to null, so only UpdateFieldDeviceState events carry a field state.
        /// </summary>
        public MockDeviceStatisticUpdateContract(PhysicalAddress deviceId, GameEventType eventType, ushort opponentId, ushort playerId, TeamValue opponentTeamColor, TeamValue playerTeamColor, int ratePoints, ushort revivalsCount, int shotsCount, ushort woundsCount, ushort deathsCount, ushort fragsCount, IEnumerable<AchievementType> achievements, int ammunitionCount, DateTime eventTime, ushort hitsCount, string opponentName, string playerName, FieldDeviceState? fieldState = null)
        {
            DeviceId = deviceId;
            EventType = eventType;
            OpponentId = opponentId;
            PlayerId = playerId;
            OpponentTeamColor = opponentTeamColor;
            PlayerTeamColor = playerTeamColor;
            RatePoints = ratePoints;
            RevivalsCount = revivalsCount;
            // shotsCount is an int narrowed to ushort in an unchecked cast, so 65536 would become
            // 0.
            ShotsCount = (ushort) shotsCount;
            WoundsCount = woundsCount;
            DeathsCount = deathsCount;
            FragsCount = fragsCount;
            Achievements = achievements;
            AmmunitionCount = ammunitionCount;
            EventTime = eventTime;
            HitsCount = hitsCount;
            OpponentName = opponentName;
            PlayerName = playerName;
            FieldState = fieldState;
        }

        /// <summary>
        /// Always returns the same text; no debug payload is kept.
        /// </summary>
        public string GetDebugData()
        {
            return "n/a";
        }

        public PhysicalAddress DeviceId { get; set; }
        public GameEventType EventType { get; set; }
        public ushort OpponentId { get; set; }
        public ushort PlayerId { get; set; }
        public TeamValue OpponentTeamColor { get; set; }
        public TeamValue PlayerTeamColor { get; set; }
        public int RatePoints { get; set; }
        public ushort RevivalsCount { get; set; }
        public ushort ShotsCount { get; set; }
        public ushort WoundsCount { get; set; }
        public ushort DeathsCount { get; set; }
        public ushort FragsCount { get; set; }
        /// <summary>
        /// This property and the other counters not taken by a constructor stay at their defaults
        /// unless set afterwards.
        /// </summary>
        public ushort TeammateFragsCount { get; set; }
        public IEnumerable<AchievementType> Achievements { get; set; }
        public int AmmunitionCount { get; set; }
        public DateTime EventTime { get; set; }
        public ushort HitsCount { get; set; }
        public ushort DeviceCapturingCount { get; set; }
        public ushort DeviceStartCapturingCount { get; set; }
        public ushort TreatmentsCount { get; set; }
        public ushort ExplosionsCount { get; set; }
        public string OpponentName { get; set; }
        public string PlayerName { get; set; }
        public short HealthPointsChanged { get; set; }
        public FieldDeviceState? FieldState { get; set; }
        /// <summary>
        /// Always null; subscribers reading current device state from this type get nothing.
        /// </summary>
        public IDeviceCurrentStateData CurrentState { get {
                return null;
            } }
        /// <summary>
        /// Always true, so every instance is treated as a device update.
        /// </summary>
        public bool IsDeviceUpdate => true;
        public DeviceType DeviceType { get; set; }
        public DeviceStateChangedType CurrentStateChanges { get; set; }
    }
}
