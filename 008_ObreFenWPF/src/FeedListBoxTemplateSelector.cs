/*
 * Chooses the data template for each event feed entry from its event type, and uses the explosion
 * template for any type not matched earlier.
 */
using System.Windows;
using System.Windows.Controls;
using ObreFen.Common;
using ObreFen.WPF.Common;

namespace ObreFen.WPF
{
    public class FeedListBoxTemplateSelector : DataTemplateSelector
    {
        public DataTemplate FragEventFeedItemTemplate { get; set; }
        public DataTemplate NCExplosionTemplate { get; set; }
        public DataTemplate NCEventFeedItemTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var fedDvObject = item as DeviceEventFeedData;
            // Items that are not DeviceEventFeedData get a null template from this selector.
            if (fedDvObject == null)
            {
                return null;
            }
            else
            {
                if (fedDvObject.EventType == GameEventType.Frag)
                {
                    return FragEventFeedItemTemplate;
                }

                // Capture and deactivation events share one template; every other non-frag type
                // falls through to the explosion template below.
                if (fedDvObject.EventType == GameEventType.DeviceCapturing
                    || fedDvObject.EventType == GameEventType.DeviceDeactivation)
                {
                    return NCEventFeedItemTemplate;
                }

                return NCExplosionTemplate;

            }
        }
    }
}
