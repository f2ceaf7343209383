/*
 * Shortens display strings longer than 14 characters to fit a combo box, passing non-strings and
 * blank strings through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ObreFen.WPF.Converters
{
    public class ParameterMultiValueComboBoxTrimmedDisplayValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string initialParameter) || string.IsNullOrWhiteSpace(initialParameter))
            {
                return value;
            }

            if (initialParameter.Length > MaxValueLength)
            {
                // Keeps the first 11 characters so the result with the three-dot suffix is at most
                // 14, and trims separators left at the cut: "Red; Blue; Green" becomes "Red;
                // Blue...".
                initialParameter = initialParameter.Substring(0, MaxValueLength - Postfix.Length).Trim(' ', ';', ',') + Postfix;
            }

            return initialParameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private const int MaxValueLength = 14;
        private const string Postfix = "...";
    }
}
