/*
 * Builds an icon resource name from a weapon type. The name is the enum member's name, with
 * "Small" appended when the binding parameter selects the two-weapon layout.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using ObreFen.Common;


namespace ObreFen.WPF.Converters
{
    public class SlotWeaponTypeIconConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            if ( !( value is WeaponType weaponType ) )
            {
                return null;
            }

            // When the parameter is missing or is not a WeaponLayoutType, the single-weapon layout
            // applies and no suffix is added.
            WeaponLayoutType weaponLayoutType = WeaponLayoutType.OneWeapon;
            if ( parameter is WeaponLayoutType layoutType )
            {
                weaponLayoutType = layoutType;
            }

            string suffix = weaponLayoutType == WeaponLayoutType.TwoWeapons ? "Small" : "";
            // A value outside the enum's defined members, such as an integer cast to WeaponType,
            // becomes "Unknown", or "UnknownSmall" in the two-weapon layout.
            if ( !Enum.IsDefined( typeof( WeaponType ), weaponType ) )
            {
                return $"Unknown{suffix}";
            }

            return $"{weaponType}{suffix}";
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            throw new NotSupportedException();
        }
    }
}
