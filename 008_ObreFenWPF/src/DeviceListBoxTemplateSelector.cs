/*
 * Chooses the data template for each list item by the device's connection type: Bluetooth and USB
 * devices get their own templates, and any other device view model gets the default one.
 */
using ObreFen.Common;
using System.Windows;
using System.Windows.Controls;

namespace ObreFen.WPF
{
    public class DeviceListBoxTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultDataTemplate { get; set; }
        public DataTemplate BluetoothDataTemplate { get; set; }
        public DataTemplate UsbDeviceDataTemplate { get; set; }

        public override System.Windows.DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var device = item as DeviceViewModel;
            // Items that are not device view models get no template from this selector.
            if (device == null)
            {
                return null;
            }

           var isUsb = device.ConnectionType == DeviceConnectionType.Usb;

            if (device.ConnectionType == DeviceConnectionType.Bluetooth)
            {
                return BluetoothDataTemplate;
            }
            if (isUsb)
            {
                return UsbDeviceDataTemplate;
            }
            return DefaultDataTemplate;
        }
    }
}
