/*
 * Looks up a Style for an AdditionalDeviceType value in a XAML resource dictionary, using the
 * value's name as the key. The dictionary is shared by all instances and is loaded on the first
 * Convert call. If loading fails, Convert returns null and tries to load again on the next call.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using ObreFen.Common;

namespace ObreFen.WPF.Converters
{
    public class AdditionalDeviceTypeToStyleConverter : IValueConverter
    {
        /// <summary>
        /// Static, so every converter instance shares it; stays null until a load succeeds.
        /// </summary>
        private static ResourceDictionary _iconsConvertedFromSvgResourceDictionary;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            AdditionalDeviceType additionalDeviceType;
            if (value is AdditionalDeviceType)
                additionalDeviceType = (AdditionalDeviceType)value;
            else
                return null;

            if (_iconsConvertedFromSvgResourceDictionary == null)
            {
                TryLoadResourceDictionary();
            }

            if (_iconsConvertedFromSvgResourceDictionary == null)
            {
                return null;
            }

            // The enum member name is the resource key, so renaming a member needs the matching
            // x:Key renamed in the dictionary.
            string resourceKey = additionalDeviceType.ToString();
            if (!_iconsConvertedFromSvgResourceDictionary.Contains(resourceKey))
            {
                return null;
            }

            // Returns null when the keyed resource is not a Style.
            return _iconsConvertedFromSvgResourceDictionary[resourceKey] as Style;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private void TryLoadResourceDictionary()
        {
            // Any exception is swallowed, so a missing or broken resource file only leaves the
            // field null.
            try
            {
               _iconsConvertedFromSvgResourceDictionary = (ResourceDictionary)Application.LoadComponent(new Uri("/Resources/Styles/IconsConvertedFromSvg.xaml", UriKind.Relative));
            }
            catch
            {
            }
        }
    }
}
