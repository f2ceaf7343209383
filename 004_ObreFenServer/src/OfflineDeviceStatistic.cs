/*
 * Keeps one device's statistics for a game that was played without a live connection. The
 * constructor takes the device's address, player id, team, name and recorded events, and the
 * counters start at zero. Each later SubmitUpdate call adds an update's figures to the counters
 * and may change the team. OfflineGameStatistic creates these objects, replays their Events and
 * then feeds the resulting updates back in. Most device members here are fixed values or empty
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading;

using ObreFen.Common;
using ObreFen.Server.Statistic;

namespace ObreFen.Server
{
    internal class OfflineDeviceStatistic : IDeviceGameStatistic
    {
        /// <param name="deviceId">MAC-адрес устройства</param>
        /// <param name="playerId">User-ID устройства</param>
        /// <param name="team">Команда игрока</param>
        /// <param name="playerName">Имя игрока, назначенного устройству</param>
        /// <param name="events">Игровые события устройства</param>
        public OfflineDeviceStatistic(PhysicalAddress deviceId, ushort playerId, TeamValue team, string playerName, IList<IDeviceEvent> events)
        {
            DeviceId = deviceId;
            PlayerId = playerId;
            TeamColor = team;
            PlayerGameNickName = playerName;
            // The caller's list is kept as given, not copied, so later changes to it show up in
            // Events.
            Events = events;
        }

        public ushort PlayerId { get; private set; }

        public TeamValue TeamColor { get; set; }

        public IList<IDeviceEvent> Events { get; }

        #region Статистика

        /// <summary>
        /// Hits divided by shots, with a zero shot count replaced by 1 so there is no division by
        /// zero; e.g. 3 hits out of 4 shots gives 0.75, and 0 shots with 0 hits gives 0.
        /// </summary>
        public decimal Accuracy => (decimal)HitsCount / (ShotsCount == 0 ? 1 : ShotsCount);
        public ushort DeathsCount { get; private set; }
        public ushort DeviceCapturingsCount { get; private set; }
        public ushort FragsCount { get; private set; }
        public ushort HitsCount { get; private set; }
        public int RatePoints { get; private set; }
        public ushort RevivalsCount { get; private set; }
        public ushort ShotsCount { get; private set; }
        public ushort TeammateKillsCount { get; private set; }
        public ushort TreatmentsCount { get; private set; }
        public ushort WoundsCount { get; private set; }

        #endregion

        #region IDevice

        /// <summary>
        /// MAC-адрес устройства
        /// </summary>
        public PhysicalAddress DeviceId { get; private set; }

        public DeviceType DeviceType => DeviceType.Complex;

        /// <summary>
        /// Has no setter and is not assigned anywhere here, so it keeps the enum's default value.
        /// </summary>
        public DeviceStateEnum DeviceState { get; }

        public bool IsVampireEnabled => false;

        public int AmmunitionCount => 1;

        public string PlayerGameNickName { get; private set; }

        /// <summary>
        /// Stays null until SetDeviceCapturing is called.
        /// </summary>
        public ushort? CapturedDevicePlayerId { get; private set; }

        public int CapturingPoints { get; set; }

        public DateTime CapturingStartTime { get; private set; }

        #endregion

        /// <summary>
        /// Two statistics are equal when their device addresses match; player id, team and counters
        /// are not compared.
        /// </summary>
        public bool Equals(IDeviceGameStatistic other) => Equals(DeviceId, other.DeviceId);

        public void ReplaceDevice(IPlayableDeviceContract device)
        {
        }

        public void SetDeviceCapturing(ushort devicePlayerId, DateTime startTime)
        {
            CapturedDevicePlayerId = devicePlayerId;
            CapturingStartTime = startTime;
            // Starting a new capture resets the points gathered for the previous one.
            CapturingPoints = 0;
        }

        public void SubmitUpdate(IDeviceStatisticUpdateContract update)
        {
            // Each update adds to the running totals; e.g. 5 shots so far plus an update with 2
            // gives 7. The ushort counters use unchecked compound addition and wrap past 65535.
            RatePoints += update.RatePoints;
            WoundsCount += update.WoundsCount;
            ShotsCount += update.ShotsCount;
            RevivalsCount += update.RevivalsCount;
            DeathsCount += update.DeathsCount;
            FragsCount += update.FragsCount;
            HitsCount += update.HitsCount;

            // The device takes the team carried by the latest update.
            if (TeamColor != update.PlayerTeamColor)
            {
                TeamColor = update.PlayerTeamColor;
            }

            // The counters below are driven by the event type rather than by update fields. Both
            // medicine events add to TreatmentsCount, and other event types only change the sums
            // above.
            switch (update.EventType)
            {
                case GameEventType.YouGetMedicines:
                    TreatmentsCount += 1;
                    break;
                case GameEventType.YouGetRespawnMedicine:
                    TreatmentsCount += 1;
                    break;
                case GameEventType.YouCapturingFlag:
                    DeviceCapturingsCount += 1;
                    break;
                case GameEventType.YouTeammateKilling:
                    TeammateKillsCount += 1;
                    break;
            }
        }

        public void SetPlayerId(ushort playerId) => PlayerId = playerId;

        public void RunReadStatisticTask(CancellationToken cancellationToken)
        {
        }
    }
}
