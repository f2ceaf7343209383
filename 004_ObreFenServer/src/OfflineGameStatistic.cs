/*
 * Builds offline game statistics in two steps. First, SubmitDeviceEvents is called once per device
 * with that device's recorded events. Then ProcessStats replays every event through a
 * GameStatisticProcessor, applies the resulting updates to the matching devices and returns the
 * processor's per-device statistics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

using ObreFen.Common;

namespace ObreFen.Server
{
    public class OfflineGameStatistic
    {
        /// <summary>
        /// Holds only OfflineDeviceStatistic instances, because SubmitDeviceEvents is the only
        /// place that adds to it; the cast in ProcessStats relies on this.
        /// </summary>
        private IList<IDeviceGameStatistic> _devices = new List<IDeviceGameStatistic>();

        public OfflineGameStatistic(Guid gameId)
        {
            GameId = gameId;
        }

        public Guid GameId { get; }

        public void SubmitDeviceEvents(PhysicalAddress deviceId, string deviceName, IList<IDeviceEvent> events)
        {
            // A device whose events contain no start-game event is skipped, since the player id
            // and team come from that event.
            var startGameEvent = events.FirstOrDefault(x => x is Statistic.StartGameDeviceEvent) as Statistic.StartGameDeviceEvent;
            if (startGameEvent == null)
                return;

            var playerId = startGameEvent.PlayerID;
            // A null or empty device name is replaced by a name from RandomPlayerNameProvider.
            var playerName = (String.IsNullOrEmpty(deviceName))
                ? RandomPlayerNameProvider.Instance.GetPlayerName()
                : deviceName;

            _devices.Add(new OfflineDeviceStatistic(deviceId, playerId, startGameEvent.PlayerTeam, playerName, events));
        }

        public IEnumerable<IDeviceGameStatistic> ProcessStats(Dictionary<GameEventType, int> eventPoints)
        {
            var statisticProcessor = GameStatisticProcessor.CreateOffline(_devices, eventPoints);
            var updates = new List<IDeviceStatisticUpdateContract>();

            // All updates are collected before any are applied, so every event is submitted with
            // the team the device had at game start.
            foreach (OfflineDeviceStatistic device in _devices)
            {
                foreach (var _event in device.Events)
                {
                    var _updates = statisticProcessor.SubmitEvent(_event, device.PlayerId, device.TeamColor);
                    updates.AddRange(_updates);
                }
            }

            foreach (var deviceUpdates in updates.GroupBy(x => x.PlayerId))
            {
                // If two devices share a player id, only the first one receives that id's updates.
                // Updates for ids with no device are dropped.
                var player = _devices.FirstOrDefault(x => x.PlayerId == deviceUpdates.Key);

                if (player != null)
                {
                    foreach (var update in deviceUpdates)
                    {
                        player.SubmitUpdate(update);
                    }
                }
            }

            // The returned objects come from the processor, which was built from the same _devices
            // list that was just updated.
            return statisticProcessor.DeviceStats;
        }
    }
}
