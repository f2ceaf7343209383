/*
 * Decides whether an icon is shown by comparing two pairs of bound values. values[0] and values[1]
 * must be equal TeamValue values, and values[2] and values[3] must be equal FieldDeviceState
 * values. Any value of the wrong type, or fewer than four values, collapses the icon.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using ObreFen.Common;

namespace ObreFen.WPF.Converters
{
    class NuclearCaseIconVisibilityMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Fewer than four bindings cannot supply both pairs, so the icon is hidden.
            if (values != null && values.Length < 4)
            {
                return Visibility.Collapsed;
            }

            object objTeamValue = values[0];

            TeamValue team1, team2;
            if (objTeamValue is TeamValue)
            {
                team1 = (TeamValue)objTeamValue;
                objTeamValue = values[1];
                if (objTeamValue is TeamValue)
                    team2 = (TeamValue)objTeamValue;
                else
                    return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Collapsed;
            }

            FieldDeviceState deviceState1, deviceState2;
            object objFieldDeviceState = values[2];

            if (objFieldDeviceState is FieldDeviceState)
            {
                deviceState1 = (FieldDeviceState)objFieldDeviceState;
                objFieldDeviceState = values[3];
                if (objFieldDeviceState is FieldDeviceState)
                    deviceState2 = (FieldDeviceState)objFieldDeviceState;
                else
                    return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Collapsed;
            }

            // Both comparisons must hold: equal teams with different device states still give
            // Collapsed.
            bool teamsAreSame = team1 == team2;
            bool deviceStatesAreEquals = deviceState1 == deviceState2;
            return teamsAreSame && deviceStatesAreEquals ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
