// Stand-in for Windows.Storage.Streams (WinRT buffers, DataReader, DataWriter) and the IBuffer.ToArray
// extension of System.Runtime.InteropServices.WindowsRuntime, as ObreFen.Ble calls them.
using System;
using System.Collections.Generic;
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    internal sealed class Buffer : IBuffer
    {
        internal readonly byte[] Bytes;
        internal Buffer(byte[] bytes) { Bytes = (byte[])bytes.Clone(); }
        public uint Length => (uint)Bytes.Length;
    }

    public sealed class DataReader
    {
        private readonly byte[] _bytes;
        private int _position;

        private DataReader(byte[] bytes) { _bytes = bytes; }

        /// <summary>
        /// Only an IBuffer made by DetachBuffer here passes this cast, and any other implementation
        /// throws InvalidCastException, whereas the WinRT DataReader.FromBuffer accepts any
        /// IBuffer.
        /// </summary>
        public static DataReader FromBuffer(IBuffer buffer) => new DataReader(((Buffer)buffer).Bytes);

        public void ReadBytes(byte[] value)
        {
            if (_bytes.Length - _position < value.Length)
            {
                throw new InvalidOperationException("The operation attempted to access data outside the valid range");
            }

            Array.Copy(_bytes, _position, value, 0, value.Length);
            _position += value.Length;
        }
    }

    public sealed class DataWriter
    {
        private readonly List<byte> _bytes = new List<byte>();

        public void WriteBytes(byte[] value) => _bytes.AddRange(value);

        public IBuffer DetachBuffer()
        {
            var buffer = new Buffer(_bytes.ToArray());
            _bytes.Clear();
            return buffer;
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static byte[] ToArray(this IBuffer source) => (byte[])((global::Windows.Storage.Streams.Buffer)source).Bytes.Clone();
    }
}
