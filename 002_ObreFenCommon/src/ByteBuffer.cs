/*
 * A byte array read from front to back. The Get methods return bytes and move past them;
 * ReadBytes only looks ahead. GetBytes(offset, count) reads at a fixed place, cut at the end.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ObreFen.Common
{
    public class ByteBuffer
    {
        /// <summary>
        /// The array is kept as given and never copied, so changes the caller makes to it
        /// afterwards show through every read.
        /// </summary>
        private readonly byte[] _data;

        public ByteBuffer(byte[] data)
        {
            // A null array becomes an empty one, so Length and UnreadLength are 0 and every
            // counted read of one or more bytes throws.
            _data = data ?? new byte[0];
        }

        public int Length => _data.Length;
        public int CurrentIndex { get; private set; }
        public int UnreadLength => _data.Length - CurrentIndex;

        /// <summary>
        /// Returns a copy, so callers cannot change the buffer's contents through the result.
        /// </summary>
        public byte[] GetData() => _data.ToArray();

        /// <summary>
        /// Reads everything from CurrentIndex to the end and moves CurrentIndex to Length; on a
        /// fully read buffer it returns an empty array.
        /// </summary>
        public byte[] GetUnreadData() => GetBytes(UnreadLength);

        /// <summary>
        /// Looks ahead without moving CurrentIndex; Take stops at the end, so a 10-byte buffer at
        /// index 8 gives 2 bytes for ReadBytes(4) and throws nothing.
        /// </summary>
        public byte[] ReadBytes(int count) => _data.Skip(CurrentIndex).Take(count).ToArray();

        public byte[] GetBytes(int count)
        {
            // Reading past the end throws instead of returning a short array, so the BitConverter
            // calls below always get the full width they need.
            if (count > UnreadLength)
                throw new IndexOutOfRangeException($"{count} bytes asked, {UnreadLength} left");
            var bytes = ReadBytes(count);
            // The index moves only after the bytes are taken, so a failed read leaves the position
            // unchanged.
            CurrentIndex += count;
            return bytes;
        }

        /// <summary>
        /// Ignores CurrentIndex and never moves it; an offset past the end gives an empty array.
        /// </summary>
        public byte[] GetBytes(int offset, int count) => _data.Skip(offset).Take(count).ToArray();

        /// <summary>
        /// Unsafe.SizeOf&lt;T&gt; gives T's size in bytes, for example 4 for int and 16 for Guid,
        /// and that many bytes are consumed.
        /// </summary>
        public byte[] GetBytes<T>() where T : struct => GetBytes(Unsafe.SizeOf<T>());

        /// <summary>
        /// Skipping reads the bytes and drops them, so skipping past the end throws just as reading
        /// does.
        /// </summary>
        public void SkipBytes(int count) => GetBytes(count);

        public byte GetByte() => BitConverterEx.GetByte(this);
        public ushort GetUInt16() => BitConverterEx.GetUInt16(this);
        public int GetInt32() => BitConverterEx.GetInt32(this);
        public uint GetUInt32() => BitConverterEx.GetUInt32(this);
    }

    /// <summary>
    /// Little-endian values: one GetX(ByteBuffer) and one ToBytes(x) per type (found by reflection).
    /// </summary>
    public static class BitConverterEx
    {
        public static byte GetByte(ByteBuffer buffer) => buffer.GetBytes(1)[0];
        public static sbyte GetSByte(ByteBuffer buffer) => unchecked((sbyte)buffer.GetBytes(1)[0]);
        public static bool GetBoolean(ByteBuffer buffer) => buffer.GetBytes(1)[0] != 0;
        /// <summary>
        /// BitConverter uses the machine's byte order, which gives the little-endian format named
        /// in the summary on little-endian hardware.
        /// </summary>
        public static short GetInt16(ByteBuffer buffer) => BitConverter.ToInt16(buffer.GetBytes(2), 0);
        public static ushort GetUInt16(ByteBuffer buffer) => BitConverter.ToUInt16(buffer.GetBytes(2), 0);
        public static int GetInt32(ByteBuffer buffer) => BitConverter.ToInt32(buffer.GetBytes(4), 0);
        public static uint GetUInt32(ByteBuffer buffer) => BitConverter.ToUInt32(buffer.GetBytes(4), 0);
        public static long GetInt64(ByteBuffer buffer) => BitConverter.ToInt64(buffer.GetBytes(8), 0);
        /// <summary>
        /// Consumes 16 bytes in the same layout that ToBytes(Guid) writes, so a Guid written and
        /// read back is unchanged.
        /// </summary>
        public static Guid GetGuid(ByteBuffer buffer) => new Guid(buffer.GetBytes(16));

        public static byte[] ToBytes(byte value) => new[] { value };
        /// <summary>
        /// The unchecked cast keeps the bit pattern: -1 becomes 0xFF, and GetSByte turns 0xFF back
        /// into -1.
        /// </summary>
        public static byte[] ToBytes(sbyte value) => new[] { unchecked((byte)value) };
        /// <summary>
        /// Writes true as 1, but GetBoolean treats any nonzero byte as true.
        /// </summary>
        public static byte[] ToBytes(bool value) => new[] { value ? (byte)1 : (byte)0 };
        public static byte[] ToBytes(short value) => BitConverter.GetBytes(value);
        public static byte[] ToBytes(ushort value) => BitConverter.GetBytes(value);
        public static byte[] ToBytes(int value) => BitConverter.GetBytes(value);
        public static byte[] ToBytes(uint value) => BitConverter.GetBytes(value);
        public static byte[] ToBytes(long value) => BitConverter.GetBytes(value);
        public static byte[] ToBytes(ulong value) => BitConverter.GetBytes(value);
        public static byte[] ToBytes(Guid value) => value.ToByteArray();
    }
}
