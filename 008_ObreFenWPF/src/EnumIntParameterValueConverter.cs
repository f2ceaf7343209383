/*
 * Three converters between raw integer values and an enum V, one for each raw type: int, ulong and
 * byte. The int and ulong versions check Enum.IsDefined and return default(V), the enum's zero
 * value, for any undefined number. The byte version uses Enum.ToObject, so undefined values are
 * kept as they are. Converting back uses System.Convert to the raw type.
 */
using System;

namespace ObreFen.WPF
{
    public class EnumIntParameterValueConverter<V> : IParameterValueConverter<int, V> where V : struct
    {
        public V Convert(int input)
        {
            if (!Enum.IsDefined(typeof(V), input))
            {
                return default(V);
            }
            return (V)(object)input;
        }

        public int ConvertBack(V input)
        {
            return System.Convert.ToInt32(input);
        }
    }

    public class EnumLongParameterValueConverter<V> : IParameterValueConverter<ulong, V> where V : struct
    {
        public V Convert(ulong input)
        {
            if (!Enum.IsDefined(typeof(V), input))
            {
                return default(V);
            }
            return (V)(object)input;
        }

        public ulong ConvertBack(V input)
        {
            return System.Convert.ToUInt64(input);
        }
    }

    public class EnumByteParameterValueConverter<V> : IParameterValueConverter<byte, V> where V : struct
    {
        public V Convert(byte input)
        {
            return (V)Enum.ToObject(typeof(V), input);
        }

        public byte ConvertBack(V input)
        {
            return System.Convert.ToByte(input);
        }
    }
}
