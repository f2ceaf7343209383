/*
 * Non-null values give Visible; null gives InvisibleType, which defaults to Collapsed and can be
 * set, for instance to Hidden to keep layout space.
 */
using System.Globalization;
using System.Windows;

namespace ObreFen.WPF.Converters
{
    public class NullToVisibilityConverter : ConverterBase
    {
        public override object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? InvisibleType : Visibility.Visible;
        }

        public Visibility InvisibleType { get; set; } = Visibility.Collapsed;
    }
}
