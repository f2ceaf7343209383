/*
 * Casts a raw byte to MasterType and back with no range check, so undefined values pass through
 * unchanged.
 */
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class MasterTypeParameterValueConverter : IParameterValueConverter<byte, MasterType>
    {
        public MasterType Convert(byte input)
        {
            return (MasterType)(input & 255);
        }

        public byte ConvertBack(MasterType input)
        {
            return (byte)input;
        }
    }
}
