/*
 * Converts a plain string to a SecureString and back for bindings, letting NetworkCredential copy
 * the characters each way. Convert goes from string to SecureString and ConvertBack goes the other
 * way. An input of the wrong type, or null, gives null.
 */
using System;
using System.Globalization;
using System.Net;
using System.Security;
using System.Windows.Data;


namespace ObreFen.WPF.Converters
{
    public class SecureStringConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            if ( !( value is string str ) )
            {
                return null;
            }

            return FromString( str );
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            if ( !( value is SecureString secureString ) )
            {
                return null;
            }

            return FromSecureString( secureString );
        }

        public static SecureString FromString( string str )
        {
            if ( str == null )
            {
                return null;
            }

            // A credential with an empty user name is used only to turn the string into a
            // SecureString through its SecurePassword property.
            SecureString result = new NetworkCredential( string.Empty, str ).SecurePassword;

            return result;
        }

        public static string FromSecureString( SecureString ss )
        {
            if ( ss == null )
            {
                return null;
            }

            // Reading Password copies the secure contents back into an ordinary managed string.
            string result = new NetworkCredential( string.Empty, ss ).Password;

            return result;
        }
    }
}
