/*
 * Casts a raw byte to WeaponType and back; undefined byte values are kept rather than rejected.
 */
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class WeaponTypeParameterValueConverter : IParameterValueConverter<byte, WeaponType>
    {
        public WeaponType Convert(byte input)
        {
            return (WeaponType)(input & 255);
        }

        public byte ConvertBack(WeaponType input)
        {
            return (byte)input;
        }
    }
}
