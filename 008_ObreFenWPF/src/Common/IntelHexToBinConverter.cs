/*
 * Converts Intel HEX text into a flat byte array. The text is split on the ':' record marker and
 * each record's type field is parsed. Only data records add their payload bytes, in file order.
 * Address records are not applied, so the result is a plain concatenation of payloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;

namespace ObreFen.WPF.Common
{
    public static class IntelHexToBinConverter
    {
        public static byte[] HexStringToBin(string hexSource)
        {
            var bytes        = new List<byte>();
            var binarySource = hexSource.Split(':');
            foreach (var line in binarySource)
            {
                if (line.Empty())
                {
                    continue;
                }

                // After the split, each line break sits at the tail of a piece, so it is trimmed
                // before the fixed character offsets are used.
                var l = line.TrimEnd('\r', '\n');
                l.Substring(0, 2);
                l.Substring(2, 4);
                // Characters 6–7 hold the record type; Enum.Parse reads them as a number, so "00"
                // becomes BinData.
                var type = (IntelHexRowType) Enum.Parse(typeof(IntelHexRowType), l.Substring(6, 2));
                if (type != IntelHexRowType.BinData) continue;

                // Skips the 8 header characters and the trailing 2-character checksum:
                // "02001000ABCD" followed by a checksum gives the payload "ABCD", which becomes
                // bytes 0xAB and 0xCD.
                var value = l.Substring(8, l.Length - 8 - 2);
                for (var i = 0; i < value.Length; i += 2)
                {
                    var s = Convert.ToByte(value.Substring(i, 2), 16);
                    bytes.Add(s);
                }
            }

            return bytes.ToArray();
        }

        private enum IntelHexRowType
        {
            BinData          = 0,
            EndOfFile        = 1,
            Address          = 2,
            StartSegmentAddress = 3,
            ExtendedAddress  = 4,
            StartLinearAddress = 5
        }
    }
}
