using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace ObreFen.WPF.Converters
{
    public class DurationTimeSpanToStringConverter : IValueConverter
    {
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            return ConvertToString(value);
        }

        /// <summary>
        /// Conversion from custom value to DP.
        /// </summary>
        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            return ConvertFromString(value);
        }

        /// <summary>
        /// Convert custom value to string.
        /// </summary>
        /// <param name="input">Input custom value.</param>
        /// <returns>String representing custom value.</returns>
        public static string ConvertToString(object input)
        {
            if (!(input is TimeSpan ts))
            {
                return null;
            }

            return $"{(int)ts.TotalMinutes}:{ts.Seconds:00}";
        }

        /// <summary>
        /// Convert string to custom value.
        /// </summary>
        /// <param name="input">String input.</param>
        /// <returns>TimeSpan.</returns>
        public static TimeSpan ConvertFromString(object input)
        {
            if (!(input is string str) ||
                string.IsNullOrEmpty(str) ||
                str.IndexOf(TimeSpanSplitter) < 0)
            {
                return TimeSpan.Zero;
            }

            str = Normalize(str);
            string[] strValues = str.Split(TimeSpanSplitter);
            if (strValues.Length != 2)
            {
                return TimeSpan.Zero;
            }

            if (!int.TryParse(strValues[0], out int minutes) ||
                !int.TryParse(strValues[1], out int seconds))
            {
                return TimeSpan.Zero;
            }

            return new System.TimeSpan(0, minutes, seconds);
        }

        /// <summary>
        /// Replaces TimeSpan placeholders with 0.
        /// </summary>
        /// <param name="input">Input string contained tiespan settings with placeholders.</param>
        /// <returns>String with setted timespan.</returns>
        public static string Normalize(string input)
        {
            string output = input.Replace(TimeSpanPlaceholder, '0');
            if (output[0] == TimeSpanSplitter)
            {
                output = output.Insert(0, "0");
            }

            return output;
        }

        /// <summary>
        /// Replaces all ungiven symblos with zero.
        /// </summary>
        /// <param name="input">Input string.</param>
        /// <returns>String with timespan setted.</returns>
        public static string Correct(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            string correcterInput = string.Empty;
            string remainInput = input;
            for (int i = 0; i < remainInput.Length; i++)
            {
                char symbol = remainInput[i];
                if (char.IsDigit(symbol) || symbol == TimeSpanSplitter || symbol == TimeSpanPlaceholder)
                {
                    correcterInput += symbol;
                }
                else
                {
                    correcterInput += "0";
                }
            }

            return correcterInput;
        }

        /// <summary>
        /// Fixes second format in time. Check value should be less than 60, if it's not it will be equal 59.
        /// </summary>
        /// <param name="input">Input string.</param>
        /// <example>
        /// 01:09 returns 01:09, 01:99 returns 01:59
        /// </example>
        /// <returns>String , that contains right time.</returns>
        public static string FixSeconds(string input)
        {
            if (string.IsNullOrEmpty(input) || !input.Contains(TimeSpanSplitter))
            {
                return input;
            }
            string[] values = input.Split(TimeSpanSplitter);
            if (values.Length != 2 || values[1].Length != 2)
            {
                return input;
            }

            if (!int.TryParse(values[1], out int seconds))
            {
                return input;
            }

            if (seconds > 59)
            {
                seconds = 59;
            }

            return $"{values[0]}{TimeSpanSplitter}{seconds:00}";
        }

        /// <summary>
        /// Check whether string valid for converting to timespan.
        /// </summary>
        /// <param name="input">Input string.</param>
        /// <returns>Check result.</returns>
        public static bool IsValid(string input)
        {
            return input.All(c => char.IsDigit(c) || c == TimeSpanSplitter);
        }

        /// <summary>
        /// Convert given string to editable format.
        /// </summary>
        /// <param name="input">Input string.</param>
        /// <param name="maxLength">Number of symbols that user can type.</param>
        /// <returns>String with placeholders on empty places.</returns>
        public static string ConvertToEditable(string input, int maxLength)
        {
            int length = maxLength - input.Length;
            if (length > 0)
            {
                return input.Insert(0, GetPlaceholder(length, TimeSpanPlaceholder));
            }

            return input;
        }

        /// <summary>
        /// Returns string placeholder with given length and symbol.
        /// </summary>
        /// <param name="length">Placeholder length.</param>
        /// <param name="placeholder">Plaseholder symbol.</param>
        /// <returns>String placeholder.</returns>
        public static string GetPlaceholder(int length, char placeholder)
        {
            return new string(new int[length].Select(i => placeholder).ToArray());
        }

        public const char TimeSpanSplitter = ':';
        public const char TimeSpanPlaceholder = '_';
    }
}
