namespace ObreFen.Common
{
    /// <summary>Kind of file written to a device slot.</summary>
    public enum FileDataType : byte
    {
        Bin,
        Hex,
        Wav,
        Sound = Wav
    }

    /// <summary>Audio format code of a WAV file's fmt chunk.</summary>
    public enum WavFileFormat : ushort
    {
        Pcm = 1,
        IeeeFloat = 3,
        Extensible = 0xFFFE
    }
}
