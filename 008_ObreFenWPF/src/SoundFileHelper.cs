/*
 * Reads a WAV file's format and samples for upload to a device, and computes the CRC-32 the
 * device reports for a stored file. The samples may be padded with zeros to a whole number of
 * blocks.
 */
using System;
using System.IO;
using System.Text;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public static class SoundFileHelper
    {
        /// <summary>
        /// Walks the RIFF chunks in order. The first "fmt " chunk gives the format, and the first
        /// "data" chunk after it gives the samples, which ends the call. A data chunk met before
        /// any fmt chunk is skipped like any other chunk.
        /// </summary>
        public static SoundFileData ParseSoundFile(byte[] fileBytes, int blockSize = 1)
        {
            using var reader = new BinaryReader(new MemoryStream(fileBytes));
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
            {
                throw new InvalidDataException("Not a RIFF file");
            }
            // The RIFF size and the four-byte form type are read past without being checked.
            reader.ReadUInt32();
            reader.ReadBytes(4);
            SoundFileData result = null;
            // A chunk header needs 8 bytes, so fewer than 8 left ends the walk.
            while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
            {
                var chunkId = Encoding.ASCII.GetString(reader.ReadBytes(4));
                var chunkSize = (int)reader.ReadUInt32();
                if (chunkId == "fmt ")
                {
                    var format = reader.ReadUInt16();
                    var channels = reader.ReadUInt16();
                    var sampleRate = reader.ReadUInt32();
                    // These 6 bytes are the fmt fields between sample rate and bits per sample
                    // (byte rate and block align).
                    reader.ReadBytes(6);
                    var bitDepth = reader.ReadUInt16();
                    result = new SoundFileData(channels, sampleRate, bitDepth, format);
                    // Skips whatever the fmt chunk holds past the 16 bytes read, plus the pad byte
                    // of an odd size: size 16 skips 0 bytes, 18 skips 2, 17 skips 1 + 1.
                    reader.ReadBytes(chunkSize - 16 + chunkSize % 2);
                }
                else if (chunkId == "data" && result != null)
                {
                    // A chunk that claims more than the file holds yields only the bytes present,
                    // and the rounding below uses that count.
                    var samples = reader.ReadBytes(chunkSize);
                    // Rounds up to a whole number of blocks; for 1000 bytes and blockSize 512,
                    // (1000 + 511) / 512 * 512 = 1024. The default of 1 leaves the length
                    // unchanged.
                    var length = (samples.Length + blockSize - 1) / blockSize * blockSize;
                    result.SetAudioDataLength(length);
                    Array.Copy(samples, result.AudioData, samples.Length);
                    return result;
                }
                else
                {
                    reader.ReadBytes(chunkSize + chunkSize % 2);
                }
            }
            throw new InvalidDataException("No WAV format or data chunk");
        }

        /// <summary>
        /// The common reflected CRC-32 (polynomial 0xEDB88320, start value all ones, result
        /// inverted); an empty array gives 0.
        /// </summary>
        public static uint Crc32(byte[] data)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in data)
            {
                crc ^= b;
                for (var i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
