/*
 * Byte helpers for the device protocol: joining arrays, Windows-1251 text (plain and with a
 * one-byte length prefix), times as seconds since 2000-03-01, and random MAC addresses.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

namespace ObreFen.Common.Extensions
{
    public static class DeviceExtension
    {
        /// <summary>
        /// This is the zero point of ToIntSecondsForTransfer. A time one minute past it gives 60,
        /// and any earlier time gives a negative count.
        /// </summary>
        private static readonly DateTime TransferEpoch = new DateTime(2000, 3, 1);
        private static readonly Encoding Encoding1251;

        static DeviceExtension()
        {
            // Code page 1251 is not built into .NET Core, so without this registration
            // GetEncoding(1251) would throw.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Encoding1251 = Encoding.GetEncoding(1251);
        }

        public static byte[] ConcatArrays(params byte[][] arrays)
        {
            // Null arrays are skipped, so ConcatArrays(a, null, b) joins a and b, and passing no
            // arrays gives an empty array.
            return arrays.Where(x => x != null).SelectMany(x => x).ToArray();
        }

        public static string ToString1251(this Array value)
        {
            // Elements of a non-byte array keep only their low byte, so the int 0x141 becomes
            // 0x41. Trailing NUL padding from fixed-width fields is then trimmed.
            var bytes = value as byte[] ?? value.Cast<object>().Select(x => unchecked((byte)Convert.ToInt64(x))).ToArray();
            return Encoding1251.GetString(bytes).TrimEnd('\0');
        }

        public static byte[] ToBytes1251(this string value) => Encoding1251.GetBytes(value ?? string.Empty);

        public static byte[] ToBytes1251WithLength(this string value)
        {
            // At most 255 bytes are kept so that the length fits the one-byte prefix. "abc" gives
            // 3 followed by its three bytes, and null gives the single byte 0.
            var bytes = value.ToBytes1251().Take(byte.MaxValue).ToArray();
            return ConcatArrays(new[] { (byte)bytes.Length }, bytes);
        }

        public static byte[] ToBytes(this ushort value) => BitConverterEx.ToBytes(value);

        public static int ToIntSecondsForTransfer(this DateTime value) => (int)(value - TransferEpoch).TotalSeconds;

        public static int GetAge(this DateTime birthDate)
        {
            var today = DateTime.Today;
            var age = today.Year - birthDate.Year;
            // One year is taken off while this year's birthday is still ahead: years differing by
            // 24 with a June birthday and a March today give 23.
            return birthDate.Date > today.AddYears(-age) ? age - 1 : age;
        }
    }

    public static class RandomMACAddressGenerator
    {
        public static PhysicalAddress GenerateMACAddress()
        {
            var bytes = Enumerable.Range(0, 6).Select(x => (byte)RandomProvider.GetInt(0, 256)).ToArray();
            // This clears bit 0 of the first octet (multicast) and sets bit 1 (locally
            // administered), so 0xA5 becomes 0xA6.
            bytes[0] = (byte)(bytes[0] & 0xFE | 0x02);
            return new PhysicalAddress(bytes);
        }
    }
}
