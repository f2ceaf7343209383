/*
 * Converts a ScreenStreamScaleType to its integer value, and a double back to a scale type rounded
 * up.
 */
using ObreFen.WPF.Common;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ObreFen.WPF.Converters
{
    class ScaleTypeToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ScreenStreamScaleType scaleType;
            if (value is ScreenStreamScaleType)
                scaleType = (ScreenStreamScaleType)value;
            else
                return 4;

            return (int)scaleType;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double dValue;
            if (value is double)
                dValue = (double)value;
            else
                return ScreenStreamScaleType.Normal;

            // Rounds up, so 2.1 and 3.0 both map to the member with value 3; non-double input
            // gives Normal.
            int iParam = (int)Math.Ceiling(dValue);

            return (ScreenStreamScaleType)iParam;
        }
    }
}
