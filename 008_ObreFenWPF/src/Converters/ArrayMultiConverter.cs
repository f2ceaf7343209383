/*
 * Packs the values of a multi-binding into an array, so a command receives several objects as one
 * parameter (for example a player and its team card).
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace ObreFen.WPF.Converters
{
    public class ArrayMultiConverter : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) => values.Clone();

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
