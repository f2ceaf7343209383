/*
 * Tests the byte-level helpers in ObreFen.Common. Each value converter must round-trip through a
 * ByteBuffer, and the buffer's reads, peeks and length cuts are checked. Length-prefixed CP1251
 * text, the transfer-seconds epoch and hex formatting are covered as well.
 */
using System;
using System.Collections.Generic;
using ObreFen.Common;
using ObreFen.Common.Extensions;
using Xunit;

namespace ObreFen.Tests.Common
{
    public class BytesTests
    {
        /// <summary>
        /// One value of each converter type, including negative signed values. A new Guid is made
        /// every time the data is enumerated.
        /// </summary>
        public static IEnumerable<object[]> Values => new[]
        {
            new object[] { (byte)0xAB }, new object[] { (sbyte)-5 }, new object[] { (short)-1234 }, new object[] { (ushort)0xBEEF },
            new object[] { -123456789 }, new object[] { 0xDEADBEEFu }, new object[] { Guid.NewGuid() }
        };

        [Theory]
        [MemberData(nameof(Values))]
        public void ConvertersRoundTripThroughBuffer(object value)
        {
            // Converters are looked up by type parameter, so the boxed value is routed to
            // RoundTrip<T> using its runtime type. Invoke wraps a failed assertion in
            // TargetInvocationException.
            var method = typeof(BytesTests).GetMethod(nameof(RoundTrip)).MakeGenericMethod(value.GetType());
            method.Invoke(null, new[] { value });
        }

        public static void RoundTrip<T>(T value)
        {
            var bytes = ValueConvertersStorage.Instance.GetConverterToBytes<T>()(value);
            var buffer = new ByteBuffer(DeviceExtension.ConcatArrays(bytes, null, new byte[] { 0x7F }));
            Assert.Equal(value, ValueConvertersStorage.Instance.GetConverterToValue<T>()(buffer));
            Assert.Equal(1, buffer.UnreadLength);
        }

        [Fact]
        public void BufferPeeksReadsAndCutsAtEnd()
        {
            // ReadBytes(2) leaves CurrentIndex at 0. Then 1, the little-endian pair 02 00 (= 2)
            // and 03 00 00 00 (= 3) are read. GetBytes(3, 100) returns the five bytes from
            // position 3 to the end instead of failing, and once the last byte has been returned
            // by GetUnreadData, GetByte throws.
            var buffer = new ByteBuffer(new byte[] { 1, 2, 0, 3, 0, 0, 0, 9 });
            Assert.Equal(new byte[] { 1, 2 }, buffer.ReadBytes(2));
            Assert.Equal(0, buffer.CurrentIndex);
            Assert.Equal(1, buffer.GetByte());
            Assert.Equal((ushort)2, buffer.GetUInt16());
            Assert.Equal(3u, BitConverterEx.GetUInt32(buffer));
            Assert.Equal(new byte[] { 3, 0, 0, 0, 9 }, buffer.GetBytes(3, 100));
            Assert.Equal(new byte[] { 9 }, buffer.GetUnreadData());
            Assert.Throws<IndexOutOfRangeException>(() => buffer.GetByte());
        }

        [Theory]
        [InlineData("Игрок 1")]
        [InlineData("")]
        public void Cp1251TextWithLengthReadsBack(string text)
        {
            // The first byte is the length, and it equals the character count because CP1251 uses
            // one byte per character. For "" the length is 0 and GetBytes(0) decodes back to "".
            var buffer = new ByteBuffer(text.ToBytes1251WithLength());
            var length = buffer.GetByte();
            Assert.Equal(text.Length, length);
            Assert.Equal(text, buffer.GetBytes(length).ToString1251());
        }

        [Fact]
        public void TransferSecondsCountFromMarch2000()
        {
            // 2000-03-02 00:00:01 gives 86401, which is one day plus one second, so zero is
            // 2000-03-01 00:00:00. ToHexString writes uppercase pairs joined by the given
            // separator.
            Assert.Equal(86400 + 1, new DateTime(2000, 3, 2, 0, 0, 1).ToIntSecondsForTransfer());
            Assert.Equal("01 AB FF", new byte[] { 1, 0xAB, 0xFF }.ToHexString(" "));
        }
    }
}
