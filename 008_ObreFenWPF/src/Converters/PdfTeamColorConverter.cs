/*
 * Maps a TeamValue to that team's brush from application resources, or to its Color when the
 * converter parameter's text is "Color". Brushes are read once into static fields when the type is
 * first used, and ConvertToBrush is public static so code outside bindings can reuse the same
 * mapping. Values that are not TeamValue are returned unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using ObreFen.Common;

namespace ObreFen.WPF.Converters
{
    public class PdfTeamColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is TeamValue team))
            {
                return value;
            }

            if (parameter?.ToString() == "Color")
            {
                return ConvertToBrush(team).Color;
            }

            return ConvertToBrush(team);
        }

        /// <summary>
        /// Team values without a matching case get Brushes.White.
        /// </summary>
        public static SolidColorBrush ConvertToBrush(TeamValue teamValue)
        {
            SolidColorBrush res = Brushes.White;
            switch (teamValue)
            {
                case TeamValue.Red:
                    res = _red;
                    break;
                case TeamValue.Blue:
                    res = _blue;
                    break;
                case TeamValue.Yellow:
                    res = _yellow;
                    break;
                case TeamValue.Green:
                    res = _green;
                    break;
                case TeamValue.Magenta:
                    res = _magenta;
                    break;
                case TeamValue.Cyan:
                    res = _cyan;
                    break;
            }
            return res;
        }

        /// <summary>
        /// UnsetValue signals to the binding engine that the converter produced no value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Each field holds null if the resource lookup does not return a SolidColorBrush.
        /// </summary>
        private static SolidColorBrush _red = ResourceHelper.GetResource("PdfRedTeamBrush") as SolidColorBrush;
        private static SolidColorBrush _blue = ResourceHelper.GetResource("PdfBlueTeamBrush") as SolidColorBrush;
        private static SolidColorBrush _yellow = ResourceHelper.GetResource("PdfYellowTeamBrush") as SolidColorBrush;
        private static SolidColorBrush _green = ResourceHelper.GetResource("PdfGreenTeamBrush") as SolidColorBrush;
        private static SolidColorBrush _magenta = ResourceHelper.GetResource("PdfMagentaTeamBrush") as SolidColorBrush;
        private static SolidColorBrush _cyan = ResourceHelper.GetResource("PdfCyanTeamBrush") as SolidColorBrush;
    }
}
