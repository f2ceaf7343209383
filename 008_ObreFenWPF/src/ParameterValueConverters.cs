/*
 * Static factory for the parameter converters used by the UI. Each property getter creates a new
 * converter instance, so callers never share one.
 */
using System;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public static class ParameterValueConverters
    {
        public static StringParameterValueConverter StringConverter
        {
            get { return new StringParameterValueConverter(); }
        }
        public static SerialNumberValueConverter SerialNumberConverter
        {
            get { return new SerialNumberValueConverter(); }
        }

        public static WeaponTypeParameterValueConverter WeaponTypeConverter
        {
            get { return new WeaponTypeParameterValueConverter(); }
        }

        public static MasterTypeParameterValueConverter MasterTypeConverter
        {
            get { return new MasterTypeParameterValueConverter(); }
        }
        
        public static EnumByteParameterValueConverter<AdditionalDeviceType> AdditionalDeviceTypeConverter
        {
            get { return new EnumByteParameterValueConverter<AdditionalDeviceType>(); }
        }

        public static TeamColorParameterValueConverter TeamColorConverter
        {
            get { return new TeamColorParameterValueConverter(); }
        }

        /// <summary>
        /// Builds DurationParameterConverter&lt;T&gt; by reflection for a type known only at run
        /// time; for example, typeof(ushort) yields DurationParameterConverter&lt;ushort&gt;. The
        /// instance is cast to the non-generic interface, and that cast throws if the type does not
        /// implement it.
        /// </summary>
        public static IParameterValueConverter DurationConverter(Type sourceParameterType)
        {
            var converterType = typeof (DurationParameterConverter<>);
                var converter = (IParameterValueConverter)Activator.CreateInstance(converterType.MakeGenericType(sourceParameterType));
                return converter;
        }
    }
}
