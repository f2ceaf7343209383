/*
 * Turns a ScreenStreamScaleType into a size chosen by the string ConverterParameter, passing each
 * size to a static method of ScreanStreamScaleTypeToSizeConverter. Margin parameters are wrapped
 * in a Thickness with only the left side set. ConvertBack reads a double back as a scale type,
 * rounded up.
 */
using ObreFen.WPF.Common;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ObreFen.WPF.Converters
{
    class ScaleTypeToSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ScreenStreamScaleType scaleType;
            if (value is ScreenStreamScaleType)
                scaleType = (ScreenStreamScaleType)value;
            else
                return 4;

            // The parameter is matched case-sensitively as an exact string; null or a non-string
            // parameter matches nothing.
            string argName = parameter as string;
            if (argName == "MainBorder")
                return ScreanStreamScaleTypeToSizeConverter.MainBorderHeight(scaleType);
            if (argName == "FontSize")
                return ScreanStreamScaleTypeToSizeConverter.FontSize(scaleType);
            if (argName == "FontSizeRate")
                return ScreanStreamScaleTypeToSizeConverter.FontSizeRate(scaleType);
            if (argName == "FontSizeNumber")
                return ScreanStreamScaleTypeToSizeConverter.FontSizeNumber(scaleType);
            if (argName == "FontSizeCurrentData")
                return ScreanStreamScaleTypeToSizeConverter.FontSizeCurrentData(scaleType);
            if (argName == "WeaponIcon")
                return ScreanStreamScaleTypeToSizeConverter.WeaponIconWidth(scaleType);
            if (argName == "HeadIcon")
                return ScreanStreamScaleTypeToSizeConverter.HeadIconWidth(scaleType);
            if (argName == "PlayerAvatar")
                return ScreanStreamScaleTypeToSizeConverter.PlayerAvatarWidth(scaleType);
            if (argName == "MainBorderMargin")
                return new Thickness(ScreanStreamScaleTypeToSizeConverter.MainBorderMargin(scaleType), 0, 0, 0);
            // Same left margin as MainBorderMargin plus 20, so a margin of 10 gives a left of 30.
            if (argName == "PlayerNameMargin")
                return new Thickness(ScreanStreamScaleTypeToSizeConverter.MainBorderMargin(scaleType) + 20, 0, 0, 0);

            // An unrecognised parameter falls back to the scale type's integer value, as in
            // ScaleTypeToIntConverter.
            return (int)scaleType;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double dValue;
            if (value is double)
                dValue = (double)value;
            else
                return ScreenStreamScaleType.Normal;

            // Rounds up, so 1.2 becomes 2, then casts to the enum.
            int iParam = (int)Math.Ceiling(dValue);

            return (ScreenStreamScaleType)iParam;
        }
    }
}
