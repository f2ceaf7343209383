/*
 * Formats a DateTime as day.month.year for display, showing a dash when the value is not a
 * DateTime or equals DateTime.MinValue, which is treated as no date.
 */
using System;
using System.Globalization;

namespace ObreFen.WPF.Converters
{
    public class LastVisitDateDisplayConverter : ConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime date))
            {
                return "-";
            }

            if (date == DateTime.MinValue)
            {
                return "-";
            }

            return date.ToString("dd.MM.yyyy");
        }
    }
}
