/*
 * Groups locally stored game statistics by device. LocalGameStatisticResult names one device by
 * its physical address and display name and collects one LocalGameStatistic per game. Each entry
 * carries the game id, duration, device address and that device's event list. The result's list
 * starts empty and is filled through its get-only property, since the list object itself can still
 * be changed.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace ObreFen.Common
{
    /// <summary>
    /// Local statistics about one game; not Ok when the device's games could not be read
    /// </summary>
    public class LocalGameStatisticResult : IResult
    {
        public bool Ok { get; set; } = true;

        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// List of game statistics
        /// </summary>
        public List<LocalGameStatistic> GamesStatistic { get; } = new List<LocalGameStatistic>();

        /// <summary>
        /// Create a local game statistic result instance
        /// </summary>
        /// <param name="deviceId">Device identifier</param>
        /// <param name="deviceName">Device name</param>
        public LocalGameStatisticResult(PhysicalAddress deviceId, string deviceName)
        {
            // Nothing here checks that each entry's DeviceId matches this device; callers keep
            // them consistent.
            DeviceId = deviceId;

            DeviceName = deviceName;
        }

        /// <summary>
        /// Identifier of the device
        /// </summary>
        public PhysicalAddress DeviceId { get; }

        /// <summary>
        /// Name of this device
        /// </summary>
        public string DeviceName { get; }
    }

    /// <summary>
    /// Class contains game and short statistics about it
    /// </summary>
    public class LocalGameStatistic
    {
        /// <summary>
        /// Evens list variable
        /// </summary>
        private List<IDeviceEvent> _events;

        /// <summary>
        /// Create game statistic entity
        /// </summary>
        /// <param name="gameId">Identifier of the game</param>
        /// <param name="duration">Duration of the game</param>
        /// <param name="deviceId">Identifier of the device</param>
        /// <param name="events">Collection of device events</param>
        public LocalGameStatistic
        (
            Guid gameId, 
            TimeSpan duration, 
            PhysicalAddress deviceId, 
            List<IDeviceEvent> events
        ) 
        {
            GameId = gameId;
            // Only this constructor assigns Duration, so the value stays as given for the life of
            // the object.
            Duration = duration;
            DeviceId = deviceId;
            // The caller's list is kept by reference, not copied, so later changes to it show up
            // through Events; a null list is stored as is and Events then returns null.
            _events = events;
        }

        /// <summary>
        /// Changeable identifier of the game for this device
        /// </summary>
        public Guid GameId { get; }

        /// <summary>
        /// Game duration
        /// </summary>
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// Device identifier
        /// </summary>
        public PhysicalAddress DeviceId { get; }

        /// <summary>
        /// List of device events
        /// </summary>
        public List<IDeviceEvent> Events => _events;
    }
}
