/*
 * Converts a serial number between a byte array and a hex string, reversing the byte order in both
 * directions so the text shows the last byte first.
 */
using System;
using System.Linq;
using ObreFen.Common;
using ObreFen.Common.Extensions;

namespace ObreFen.WPF
{
    public class SerialNumberValueConverter : IParameterValueConverter<Array, string>
    {
        public string Convert(Array input)
        {
            if (input == null)
            {
                return null;
            }
            // OfType drops any element that is not a byte, and Reverse works on a copy, so the
            // input array is left untouched.
            return input.OfType<byte>().Reverse().ToArray().ToHexString();
            
        }

        public Array ConvertBack(string input)
        {
            if (input == null)
            {
                return null;
            }
            return HexToBytes(input).Reverse().ToArray();
        }

        /// <summary>
        /// Non-hex characters such as separators are removed first, and an odd count of digits
        /// drops the last one; for example, "01-02-3" gives the digits 01023 and the bytes 01 02.
        /// </summary>
        private static byte[] HexToBytes(string hex)
        {
            var digits = new string(hex.Where(Uri.IsHexDigit).ToArray());
            var bytes = new byte[digits.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = System.Convert.ToByte(digits.Substring(i * 2, 2), 16);
            }
            return bytes;
        }
    }
}
