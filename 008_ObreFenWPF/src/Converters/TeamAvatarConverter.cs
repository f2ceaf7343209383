/*
 * Maps a team value to the relative path of that team's avatar image. Only the red, blue, yellow
 * and green teams have an image.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using ObreFen.Common;


namespace ObreFen.WPF.Converters
{
    public class TeamAvatarConverter : IValueConverter
    {
        private static string _red = "../../Resources/Images/TeamAvatars/RedTeamAvatar.png";
        private static string _blue = "../../Resources/Images/TeamAvatars/BlueTeamAvatar.png";
        private static string _yellow = "../../Resources/Images/TeamAvatars/YellowTeamAvatar.png";
        private static string _green = "../../Resources/Images/TeamAvatars/GreenTeamAvatar.png";

        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            // Values that are not a TeamValue are passed back unchanged.
            if ( !( value is TeamValue teamValue ) )
            {
                return value;
            }

            switch ( teamValue )
            {
                case TeamValue.Red:
                    return _red;
                case TeamValue.Blue:
                    return _blue;
                case TeamValue.Yellow:
                    return _yellow;
                case TeamValue.Green:
                    return _green;
            }

            // Any other team value, such as Magenta or Cyan, has no avatar and gives null.
            return null;
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            throw new NotSupportedException();
        }
    }
}
