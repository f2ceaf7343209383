/*
 * Maps a battery charge byte to the brush for one segment of a four-segment battery icon, where
 * the converter parameter is that segment's index. The charge is bucketed into a count of lit
 * segments; segments below that count share one colour chosen by the count, and the rest are
 * transparent. A non-byte value or a non-int parameter gives null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ObreFen.WPF.Converters
{
    public class BatteryPercentToPartColorConverter : IValueConverter
    {
        private static SolidColorBrush _green = new SolidColorBrush(Color.FromArgb(255, 82, 196, 26)); // #FF52C41A
        private static SolidColorBrush _yellow = new SolidColorBrush(Color.FromArgb(255, 250, 219, 20)); // #FFFADB14
        private static SolidColorBrush _red = new SolidColorBrush(Color.FromArgb(255, 255, 0, 13)); // #FFFF000D
        private static SolidColorBrush _transparent = Brushes.Transparent;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                byte percent;
                if (value is byte)
                {
                    percent = (byte)value;
                }
                else
                {
                    return null;
                }
                // The parameter must arrive as a boxed int; a ConverterParameter written as plain
                // text in XAML is a string and yields null.
                int index;
                if (parameter is int)
                {
                    index = (int)parameter;
                }
                else
                {
                    return null;
                }

                if (percent < 0)
                {
                    percent = 0;
                }
                if (percent > 100)
                {
                    percent = 100;
                }

                // Buckets: 0 gives 0 lit segments, 1–25 gives 1, 26–50 gives 2, 51–75 gives 3 and
                // 76–100 gives 4. For example 60 gives 3, so indices 0–2 are green and index 3 is
                // transparent; 40 gives two yellow segments and 10 one red.
                int batteryPart = percent == 0 ? 0 : (percent <= 25 ? 1 : (percent <= 50 ? 2 : (percent <= 75 ? 3 : 4)));
                if (index >= batteryPart)
                {
                    return _transparent;
                }
                if (batteryPart > 2)
                {
                    return _green;
                }
                if (batteryPart > 1)
                {
                    return _yellow;
                }
                if (batteryPart > 0)
                {
                    return _red;
                }

                return _transparent;
            }
            catch (Exception)
            {
                return _transparent;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
