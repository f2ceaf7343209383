namespace ObreFen.WPF
{
    /// <summary>
    /// Shows a number stored as int (a scenario's TeamsCount) as a byte and writes it back as int.
    /// </summary>
    public class IntByteParameterValueConverter : IParameterValueConverter<int, byte>
    {
        public byte Convert(int input)
        {
            return (byte)input;
        }

        public int ConvertBack(byte input)
        {
            return input;
        }
    }
}
