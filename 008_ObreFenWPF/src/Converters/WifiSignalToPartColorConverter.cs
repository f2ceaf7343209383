/*
 * Maps an RSSI reading, held as an sbyte, to the brush for one bar of a four-bar signal icon,
 * where the converter parameter is the bar index. Stronger readings light more bars and pick a
 * different colour; unlit bars are gray, as is any exception, while a non-sbyte value or a non-int
 * parameter gives null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ObreFen.WPF.Converters
{
    public class WifiSignalToPartColorConverter : IValueConverter
    {
        private static SolidColorBrush _green = new SolidColorBrush(Color.FromArgb(255, 82, 196, 26));
        private static SolidColorBrush _yellow = new SolidColorBrush(Color.FromArgb(255, 250, 219, 20));
        private static SolidColorBrush _red = new SolidColorBrush(Color.FromArgb(255, 255, 0, 13));
        private static SolidColorBrush _gray = new SolidColorBrush(Color.FromArgb(255, 217, 217, 217));

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                sbyte signal;
                if (value is sbyte)
                {
                    signal = (sbyte)value;
                }
                else
                {
                    return null;
                }
                int index;
                if (parameter is int)
                {
                    index = (int)parameter;
                }
                else
                {
                    return null;
                }

                // Thresholds are strict: above -65 every bar is green; -74 to -65 lights bars 0–2
                // green; -84 to -75 lights bars 0–1 yellow; -94 to -85 lights bar 0 red; -95 or
                // lower leaves all gray.
                if (signal > RSSI_GOOD_SIGNAL)
                {
                    return _green;
                }
                // Example: -70 with index 3 fails here and in the later checks, which require a
                // lower index, and ends gray.
                if (signal > RSSI_MEDIUM_SIGNAL && index < 3)
                {
                    return _green;
                }
                if (signal > RSSI_LOW_SIGNAL && index < 2)
                {
                    return _yellow;
                }
                if (signal > RSSI_AWFUL_SIGNAL && index < 1)
                {
                    return _red;
                }

                return _gray;
            }
            catch (Exception)
            {
                return _gray;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private const sbyte RSSI_GOOD_SIGNAL = -65;
        private const sbyte RSSI_MEDIUM_SIGNAL = -75;
        private const sbyte RSSI_LOW_SIGNAL = -85;
        private const sbyte RSSI_AWFUL_SIGNAL = -95;
    }
}
