/*
 * Parses the eight-byte legacy form of a parameter type description and exposes it through
 * IParameterTypeDescription. The constructor reads the id, the handle, a permission byte and a
 * packed flags byte, in that order, from the buffer. Signedness and writability are then derived
 * from the decoded data type and the permission flags. Names come from the Identity enum rather
 * than from ParametersIdentity.Parameters.
 */
using ObreFen.Common;
using System;

namespace ObreFen.Server.Parameters
{
    public class LegacyParameterTypeDescription : ParameterTypeDescriptionBase, IParameterTypeDescription
    {
        #region Enums
        enum DataType
        {
            UnsignedInteger = 0,
            SignedInteger = 1,
            Character = 2,
            Real = 3
        }

        [Flags]
        enum Permitions : byte
        {
            Read = 1,
            Write = 2,
            ReadInGame = 4,
            WriteInGame = 8
        }
        #endregion

        #region Public
        public new ObreFen.Common.Identity Identity => (ObreFen.Common.Identity)Id;
        #endregion

        #region Private
        Permitions _permitions;
        DataType _type;
        #endregion

        /// <summary>
        /// Real counts as signed, as SignedInteger does; UnsignedInteger and Character do not.
        /// </summary>
        public new bool HasSign => _type == DataType.SignedInteger || _type == DataType.Real;
        /// <summary>
        /// Either write flag, in game or outside it, makes the parameter writable.
        /// </summary>
        public new bool IsWritable => _permitions.HasFlag(Permitions.Write) || _permitions.HasFlag(Permitions.WriteInGame);

        public new bool IsDefined => System.Enum.IsDefined(typeof(ObreFen.Common.Identity), Id);

        public new ObreFen.Common.ProtocolVersion Version { get; private set; }

        public new string Name => Identity.ToString();

        /// <summary>
        /// Matches the bytes the constructor reads: four id bytes, two handle bytes, one permission
        /// byte and one flags byte.
        /// </summary>
        public static int ParameterTypeDescriptionByteLength = 8;

        public new int OriginalLengthInBytes => ParameterTypeDescriptionByteLength;

        public ushort Handle { get; private set; }
        
        public LegacyParameterTypeDescription(ByteBuffer buff, ProtocolVersion version)
        {
            Id = buff.GetUInt32();
            Handle = buff.GetUInt16();
            _permitions = (Permitions)buff.GetByte();
            var bits = buff.GetByte();
            // Flags byte layout: bit 7 marks an array, bits 6-5 hold the data type, bits 3-0 hold
            // the length. For example, 0xA4 gives an array of type 1 (SignedInteger) with length
            // 4.
            IsArray = (bits & 0x80) > 0;
            _type = (DataType)((bits & 0x60) >> 5);
            ByteLength = (byte)(bits & 0x0F);
            Version = version;
        }

        public override string ToShortString()
        {
            return Name + "(" + GetParameterType().Name + ")";
        }

        public new string ToFullString()
        {
            return $"{Name}({GetParameterType().Name}, {(IsWritable ? "r/w" : "r")}): length {ByteLength}, has-sign {HasSign}, is-array {IsArray}";
        }
        
        public new string ToExtendedFullString()
        {
            return ToFullString();
        }

        //ParameterTypeDescription
        uint IParameterTypeDescription.Id => base.Id;
        int IParameterTypeDescription.ByteLength => base.ByteLength;
        bool IParameterTypeDescription.IsArray => base.IsArray;

        Type IParameterTypeDescription.GetParameterType() => base.GetParameterType();

        Type IParameterTypeDescription.GetParameterElementType() => base.GetParameterElementType();

        
    }
}
