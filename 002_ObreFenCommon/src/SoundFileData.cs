/*
 * Holds the format fields of a WAV file with a sample byte buffer, which starts empty and is
 * replaced wholesale by SetAudioDataLength.
 */
namespace ObreFen.Common
{
    public class SoundFileData
    {
        private const long TICKS_IN_MS = 10000L;

        public int ChannelsCount { get; }
        public uint SampleRate { get; }
        public int BitDepth { get; }
        public WavFileFormat FileFormat { get; }
        /// <summary>
        /// Divides the buffer's byte count by sample rate, channel count and bytes per sample, then multiplies by
        /// 1000; 88200 bytes at 44100 Hz with 2 channels of 16 bits gives 0.5 * 1000 = 500.
        /// </summary>
        public int DurationMs => (int) ((double) AudioData.Length / (double) SampleRate / ChannelsCount / (BitDepth / 8.0) * 1000);//Duration of Tag or sample
        public byte[] AudioData { get; private set; }

        public SoundFileData(int channelsCount, uint sampleRate, int bitDepth, ushort fileFormat)
        {
            ChannelsCount = channelsCount;
            SampleRate = sampleRate;
            BitDepth = bitDepth;
            FileFormat = (WavFileFormat) fileFormat;
            SetAudioDataLength(0);
        }

        public void SetAudioDataLength(int length)
        {
            AudioData = new byte[length];
        }
    }
}
