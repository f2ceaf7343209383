/*
 * Maps a TeamMask to one of six team brushes read from application resources, or to a fallback
 * brush for any other mask value. The ConverterParameter controls the output. Null keeps White as
 * the fallback, the string "Color" returns the brush's Color instead of the brush, and any other
 * string is parsed as a color and used as the fallback. The static ConvertToBrush can also be
 * called directly, without a binding.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using ObreFen.Common;

namespace ObreFen.WPF.Converters
{
    [ValueConversion(typeof(TeamMask), typeof(SolidColorBrush))]
    public class TeamMaskColorConverter : IValueConverter
    {
        /// <summary>
        /// Read once when the type is first used; a resource that is not a SolidColorBrush leaves
        /// the field null, and ConvertToBrush then returns null for that team.
        /// </summary>
        private static SolidColorBrush _red = ResourceHelper.GetResource("RedTeamBrush") as SolidColorBrush;
        private static SolidColorBrush _blue = ResourceHelper.GetResource("BlueTeamBrush") as SolidColorBrush;
        private static SolidColorBrush _yellow = ResourceHelper.GetResource("YellowTeamBrush") as SolidColorBrush;
        private static SolidColorBrush _green = ResourceHelper.GetResource("GreenTeamBrush") as SolidColorBrush;
        private static SolidColorBrush _magenta = ResourceHelper.GetResource("MagentaTeamBrush") as SolidColorBrush;
        private static SolidColorBrush _cyan = ResourceHelper.GetResource("CyanTeamBrush") as SolidColorBrush;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is TeamMask teamMask))
            {
                // Non-TeamMask values pass through unchanged instead of becoming a brush.
                return value;
            }

            SolidColorBrush defaultBrush = Brushes.White;
            if (parameter != null && parameter.ToString() != "Color")
            {
                // For example, the parameter "Black" makes unmatched masks render black; a string
                // ColorConverter cannot parse throws here.
                defaultBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(parameter.ToString()));
            }

            // With "Color" the fallback stays White and the result is a Color struct rather than a
            // brush.
            return parameter?.ToString() == "Color" ? ConvertToBrush(teamMask, defaultBrush).Color : (object)ConvertToBrush(teamMask, defaultBrush);
        }

        public static SolidColorBrush ConvertToBrush(TeamMask teamValue, SolidColorBrush defaultBrush)
        {
            SolidColorBrush brush = defaultBrush;

            // Only the six named masks match; any other value returns defaultBrush.
            switch (teamValue)
            {
                case TeamMask.Red:
                    brush = _red;
                    break;
                case TeamMask.Blue:
                    brush = _blue;
                    break;
                case TeamMask.Yellow:
                    brush = _yellow;
                    break;
                case TeamMask.Green:
                    brush = _green;
                    break;
                case TeamMask.Magenta:
                    brush = _magenta;
                    break;
                case TeamMask.Cyan:
                    brush = _cyan;
                    break;
            }

            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue from ConvertBack makes a TwoWay binding leave the source unchanged.
            return DependencyProperty.UnsetValue;
        }
    }
}
