/*
 * Carries one entry of the device event feed: the initiator, the action and the recipient, with
 * team colors, an optional weapon and the event type.
 */
using System;
using ObreFen.Common;

namespace ObreFen.WPF.Common
{
    public class DeviceEventFeedData
    {
        public DeviceEventFeedData()
        {
            // The creation moment is stamped in local time once and can't be changed afterwards.
            CreatedTime = DateTime.Now;
        }

        public DateTime CreatedTime { get; }

        public DeviceType InitiatorDeviceType { get; set; }

        public string InitiatorName { get; set; }

        public TeamValue InitiatorTeamColor { get; set; }

        public WeaponType? InitiatorWeaponType { get; set; }

        public string ActionDescription { get; set; }

        public string RecipientName { get; set; }

        public TeamValue RecipientTeamColor { get; set; }

        public GameEventType EventType { get; set; }
    }
}
