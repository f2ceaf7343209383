/*
 * Describes a parameter type with fixed metadata: latest protocol version, zero byte lengths,
 * unsigned, writable, and the identity number as Id. Create works out array status and a generated
 * name, and the reported CLR type is the class's type argument. Equals compares all eight stored
 * properties, while the string methods return constant text.
 */
namespace ObreFen.WPF
{
    using System;
    using ObreFen.Common;
    using ObreFen.Common.Extensions;

    public class MockParameterTypeDescription<T>: IParameterTypeDescription
    {
        public MockParameterTypeDescription(ProtocolVersion version, uint id, int byteLength, bool hasSign, bool isWritable, bool isArray, int originalLengthInBytes, string name)
        {
            Version = version;
            Id = id;
            ByteLength = byteLength;
            HasSign = hasSign;
            IsWritable = isWritable;
            IsArray = isArray;
            OriginalLengthInBytes = originalLengthInBytes;
            Name = name;
        }

       public ProtocolVersion Version { get; }
       public uint Id { get; }
       public int ByteLength { get; }
       public bool HasSign { get; }
       public bool IsWritable { get; }
       public bool IsArray { get; }
       public int OriginalLengthInBytes { get; }
       public string Name { get; }
       public bool IsDefined => true;
       
        /// <summary>
        /// Static fields in a generic class exist once per closed type, so each T counts on its
        /// own: the first byte description and the first ushort description are both named Name #1.
        /// </summary>
        private static int _counter = 1;
        public bool Equals(IParameterTypeDescription other)
        {
            return Version == other.Version &&
                Id == other.Id &&
                ByteLength == other.ByteLength &&
                HasSign == other.HasSign &&
                IsWritable == other.IsWritable &&
                IsArray == other.IsArray &&
                OriginalLengthInBytes == other.OriginalLengthInBytes &&
                Name == other.Name;
        }

        public static IParameterTypeDescription Create<T0>(ObreFen.Common.ParametersIdentity.Parameters identity)
        {
            // True for array types such as byte[] and for System.Array itself, which
            // MockSlotContract uses for its device name parameter.
            bool isArray = typeof(T0).IsArray || typeof(T0) == typeof(Array);
            return new MockParameterTypeDescription<T0>(ProtocolVersion.LastVersion, (uint)identity, 0, false, true, isArray, 0, $"Name #{_counter++}");
        }

        public Type GetParameterElementType()
        {
            return typeof (T);
        }

        /// <summary>
        /// Both type methods return typeof(T); for T = byte[] each reports byte[].
        /// </summary>
        public Type GetParameterType()
        {
            return GetParameterElementType();
        }

        public string ToExtendedFullString()
        {
            return "Extended Full String";
        }

        public string ToFullString()
        {
            return "Full String";
        }

        public string ToShortString()
        {
            return "Short String";
        }
    }
}
