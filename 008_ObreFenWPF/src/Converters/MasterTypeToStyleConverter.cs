/*
 * Looks up a Style for a MasterType value in a XAML resource dictionary, using the enum member's
 * name as the resource key. The dictionary is loaded lazily on the first conversion into a static
 * field shared by all instances; a failed load leaves it null, makes the call return null, and is
 * retried on the next call.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using ObreFen.Common;

namespace ObreFen.WPF.Converters
{
    public class MasterTypeToStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is MasterType masterType))
            {
                return null;
            }

            if (_iconsConvertedFromSvgResourceDictionary == null)
            {
                TryLoadResourceDictionary();
            }

            if (_iconsConvertedFromSvgResourceDictionary == null)
            {
                return null;
            }

            string resourceName = masterType.ToString();
            // A missing key, or an entry that is not a Style, gives null rather than throwing.
            if (!_iconsConvertedFromSvgResourceDictionary.Contains(resourceName))
            {
                return null;
            }

            return _iconsConvertedFromSvgResourceDictionary[resourceName] as Style;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Load errors are swallowed, so a missing or broken resource file only leaves the icons
        /// without a style.
        /// </summary>
        private void TryLoadResourceDictionary()
        {
            try
            {
                _iconsConvertedFromSvgResourceDictionary =
                    (ResourceDictionary)Application.LoadComponent(
                        new Uri("/Resources/Styles/IconsConvertedFromSvg.xaml", UriKind.Relative));
            }
            catch
            {
            }
        }

        private static ResourceDictionary _iconsConvertedFromSvgResourceDictionary;
    }
}
