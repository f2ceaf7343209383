/*
 * Puts each space-separated word of a string on its own line and trims spaces, semicolons and
 * commas from both ends of each word.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;


namespace ObreFen.WPF.Converters
{
    public class SpaceSeparatedStringToNewLineSeparatedListConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            // A value that is not a string, or is null, empty or whitespace, is passed back
            // unchanged.
            if ( !( value is string spaceSeparatedString ) || string.IsNullOrWhiteSpace( spaceSeparatedString ) )
            {
                return value;
            }

            // For example, "a, b;" splits into "a," and "b;", which are trimmed to "a" and "b".
            // Two spaces in a row leave an empty item, which shows as a blank line.
            System.Collections.Generic.IEnumerable<string> split = spaceSeparatedString.Split( ' ' ).Select( i => i.Trim( ' ', ';', ',' ) );
            string newLineSplit = string.Join( Environment.NewLine, split );

            return newLineSplit;
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            throw new NotSupportedException();
        }
    }
}
