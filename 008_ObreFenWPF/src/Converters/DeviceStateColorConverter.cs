/*
 * A WPF value converter that turns a device state into the brush used to show it. The brushes are
 * read from application resources once, when the class is first used, and every converter instance
 * shares them.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

using ObreFen.Common;


namespace ObreFen.WPF.Converters
{
    public class DeviceStateColorConverter : IValueConverter
    {
        /// <summary>
        /// The `as` cast leaves a field null when the resource is not a SolidColorBrush; Convert
        /// then returns null for the matching states.
        /// </summary>
        private static SolidColorBrush _readyBrush = ResourceHelper.GetResource( "ReadyDeviceBrush" ) as SolidColorBrush;
        private static SolidColorBrush _inProgressBrush = ResourceHelper.GetResource( "InProgressDeviceBrush" ) as SolidColorBrush;
        private static SolidColorBrush _notConnectedBrush = ResourceHelper.GetResource( "NotConnectedDeviceBrush" ) as SolidColorBrush;

        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            // Values that are not a device state are passed back unchanged.
            if ( !( value is DeviceStateEnum deviceState ) )
            {
                return value;
            }

            // White is returned for any state that has no case below.
            SolidColorBrush actualBrush = Brushes.White;
            switch ( deviceState )
            {
                // The Ready and Game states share the ready brush.
                case DeviceStateEnum.Ready:
                case DeviceStateEnum.Game:
                    actualBrush = _readyBrush;
                    break;
                case DeviceStateEnum.Pending:
                    actualBrush = _inProgressBrush;
                    break;
                case DeviceStateEnum.NotConnected:
                    actualBrush = _notConnectedBrush;
                    break;
            }

            return actualBrush;
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            // The conversion is one-way; using this converter in a two-way binding throws
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
