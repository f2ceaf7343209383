/*
 * Looks up the Style for a weapon type in a weapons resource dictionary. The dictionary is loaded
 * from a XAML component the first time Convert needs it. The key is built as the icon converter
 * builds its name: the weapon name or "Unknown", plus "Small" for the two-weapon layout. The
 * result is null when the dictionary did not load, the key is missing or the entry is not a Style.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using ObreFen.Common;


namespace ObreFen.WPF.Converters
{
    public class SlotWeaponTypeToStyleConverter : IValueConverter
    {
        /// <summary>
        /// The dictionary is static, so all instances share it. It stays null until a load
        /// succeeds, and after a failed load the next Convert call tries again.
        /// </summary>
        private static ResourceDictionary _weaponsResourceDictionary;


        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            if ( !( value is WeaponType weaponType ) )
            {
                return null;
            }

            if ( _weaponsResourceDictionary == null )
            {
                TryLoadResourceDictionary();
            }

            WeaponLayoutType weaponLayoutType = WeaponLayoutType.OneWeapon;
            if ( parameter is WeaponLayoutType layoutType )
            {
                weaponLayoutType = layoutType;
            }

            // Despite the variable name, this text is appended after the weapon name. For example,
            // a defined weapon in the TwoWeapons layout gets the key "<name>Small".
            string prefix = weaponLayoutType == WeaponLayoutType.TwoWeapons ? "Small" : "";
            string weaponDefinitionKey;
            if ( !Enum.IsDefined( typeof( WeaponType ), weaponType ) )
            {
                weaponDefinitionKey = $"Unknown{prefix}";
            }
            else
            {
                weaponDefinitionKey = $"{weaponType}{prefix}";
            }

            // A dictionary that failed to load, or a missing key, gives null instead of an
            // exception from the indexer.
            if ( _weaponsResourceDictionary == null || !_weaponsResourceDictionary.Contains( weaponDefinitionKey ) )
            {
                return null;
            }

            return _weaponsResourceDictionary[weaponDefinitionKey] as Style;
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Any exception during loading is swallowed and the field stays null, so Convert then
        /// returns null for every weapon.
        /// </summary>
        private void TryLoadResourceDictionary()
        {
            try
            {
                _weaponsResourceDictionary = (ResourceDictionary)Application.LoadComponent( new Uri( "/Resources/Styles/Weapons.xaml", UriKind.Relative ) );
            }
            catch { }
        }
    }
}
