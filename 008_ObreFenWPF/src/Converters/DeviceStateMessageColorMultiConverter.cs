/*
 * Picks a brush for a device state message from two bound values: values[0] says whether the
 * message is active and values[1] gives its DeviceStateMessageType. Gray means inactive or
 * unreadable input, white an active Information message, and red any other active type. A new
 * brush is made on each call.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using ObreFen.Common;

namespace ObreFen.WPF.Converters
{
    class DeviceStateMessageColorMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object isActive = values[0];
            bool isStatusMessageActive;
            if (isActive is bool)
                isStatusMessageActive = (bool)isActive;
            else
                return new SolidColorBrush(Colors.Gray);

            if (isStatusMessageActive)
            {

                object messageType = values[1];
                DeviceStateMessageType deviceMessageType;
                if (messageType is DeviceStateMessageType)
                    deviceMessageType = (DeviceStateMessageType)messageType;
                else
                    return new SolidColorBrush(Colors.Gray);

                if (deviceMessageType == DeviceStateMessageType.Information)
                {
                    return new SolidColorBrush(Colors.White);
                }

                // Every active type other than Information lands here.
                return new SolidColorBrush(Colors.Red);
            }

            return new SolidColorBrush(Colors.Gray);
        }

        /// <summary>
        /// One-way only: returns null.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
