/*
 * Casts a raw byte to TeamValue and back without checking that the value is defined.
 */
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class TeamColorParameterValueConverter : IParameterValueConverter<byte, TeamValue>
    {
        public TeamValue Convert(byte input)
        {
            return (TeamValue)input;
        }

        public byte ConvertBack(TeamValue input)
        {
            return (byte)input;
        }
    }
}
