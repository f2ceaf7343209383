/*
 * Chooses a list's SelectionMode from three bound values: a bool flag, a selected-item count and
 * the currently configured SelectionMode. The configured mode is kept only when the flag is false
 * and at least one item is selected; every other case, including fewer than three values or any
 * value of an unexpected type, falls back to Single.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace ObreFen.WPF.Converters
{
    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public sealed class MultiHighlightedToSelectionModeConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null &&
                values.Length < 3)
            {
                return SelectionMode.Single;
            }
            bool isLight;
            int selItemsCount;
            SelectionMode existingSelectionMode;
            // Values are read in order: index 0 must be bool, index 1 int and index 2
            // SelectionMode; the first mismatch returns Single.
            object currentValue = values[0];
            if (currentValue is bool)
            {
                isLight = (bool)currentValue;
                currentValue = values[1];
                if (currentValue is int)
                {
                    selItemsCount = (int)currentValue;
                    currentValue = values[2];
                    if (currentValue is SelectionMode)
                    {
                        existingSelectionMode = (SelectionMode)currentValue;
                    }
                    else
                    {
                        return SelectionMode.Single;
                    }
                }
                else
                {
                    return SelectionMode.Single;
                }
            }
            else
            {
                return SelectionMode.Single;
            }

            if (isLight)
            {
                return SelectionMode.Single;
            }
            // Example: flag false with 2 selected and Multiple configured gives Multiple; the same
            // with 0 selected gives Single.
            if (selItemsCount > 0)
            {
                return existingSelectionMode;
            }

            return SelectionMode.Single;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
