/*
 * Maps a team value to its team brush, or to the brush's Color. The binding parameter does two
 * jobs. The string "Color" asks for a Color instead of a brush, and any other string is read as
 * the fallback color for teams with no case. ConvertToBrush is public and static so code can get
 * the same brushes without a binding.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

using ObreFen.Common;


namespace ObreFen.WPF.Converters
{
    public class TeamColorConverter : IValueConverter
    {
        /// <summary>
        /// Each team brush is read from application resources once. Where the resource is not a
        /// SolidColorBrush, the field stays null.
        /// </summary>
        private static SolidColorBrush _red = ResourceHelper.GetResource( "RedTeamBrush" ) as SolidColorBrush;
        private static SolidColorBrush _blue = ResourceHelper.GetResource( "BlueTeamBrush" ) as SolidColorBrush;
        private static SolidColorBrush _yellow = ResourceHelper.GetResource( "YellowTeamBrush" ) as SolidColorBrush;
        private static SolidColorBrush _green = ResourceHelper.GetResource( "GreenTeamBrush" ) as SolidColorBrush;
        private static SolidColorBrush _magenta = ResourceHelper.GetResource( "MagentaTeamBrush" ) as SolidColorBrush;
        private static SolidColorBrush _cyan = ResourceHelper.GetResource( "CyanTeamBrush" ) as SolidColorBrush;

        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            // Values that are not a TeamValue are passed back unchanged.
            if ( !( value is TeamValue teamValue ) )
            {
                return value;
            }

            // White is the fallback when there is no parameter, or when the parameter is "Color".
            SolidColorBrush defaultBrush = Brushes.White;
            if ( parameter != null && parameter.ToString() != "Color" )
            {
                // A parameter such as "Gray" or "#FF808080" becomes the fallback brush. A string
                // ColorConverter can't parse makes it throw.
                defaultBrush = new SolidColorBrush( (Color)ColorConverter.ConvertFromString( parameter.ToString() ) );
            }

            // In Color mode the fallback is always white, because the branch above skips the
            // "Color" parameter.
            if ( parameter?.ToString() == "Color" )
            {
                return ConvertToBrush( teamValue, defaultBrush ).Color;
            }

            return ConvertToBrush( teamValue, defaultBrush );
        }

        public static SolidColorBrush ConvertToBrush( TeamValue teamValue, SolidColorBrush defaultBrush )
        {
            SolidColorBrush brush = defaultBrush;
            // Team values without a case below keep the fallback brush that was passed in.
            switch ( teamValue )
            {
                case TeamValue.Red:
                    brush = _red;
                    break;
                case TeamValue.Blue:
                    brush = _blue;
                    break;
                case TeamValue.Yellow:
                    brush = _yellow;
                    break;
                case TeamValue.Green:
                    brush = _green;
                    break;
                case TeamValue.Magenta:
                    brush = _magenta;
                    break;
                case TeamValue.Cyan:
                    brush = _cyan;
                    break;
            }

            return brush;
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            // Returning UnsetValue tells the binding to write nothing back to the source.
            return DependencyProperty.UnsetValue;
        }
    }
}
