/*
 * Parses the five-byte parameter type description, a four-byte id followed by one packed flags
 * byte. It exposes the result through IParameterTypeDescription, with names taken from
 * ParametersIdentity.Parameters.
 */
using ObreFen.Common;
using ObreFen.Common.Extensions;
using System;
using System.Linq;

namespace ObreFen.Server.Parameters
{
    public class ParameterTypeDescription : ParameterTypeDescriptionBase, ObreFen.Common.IParameterTypeDescription
    {
        public new ParametersIdentity.Parameters Identity => (ParametersIdentity.Parameters)Id;

        public new string Name => Identity.ToString();

        public new bool IsDefined => System.Enum.IsDefined(typeof(ParametersIdentity.Parameters), Id);

        public static int ParameterTypeDescriptionByteLength = 5;

        public new int OriginalLengthInBytes => ParameterTypeDescriptionByteLength;

        public ParameterTypeDescription(ByteBuffer buff, ProtocolVersion version, DeviceLog log)
        {

            Id = buff.GetUInt32();
            var bits = buff.GetByte();
            // Flags byte: bits 4-0 hold the length, bit 5 the sign, bit 6 writability and bit 7
            // the array flag. For example, 0xC4 gives length 4, unsigned, writable, array.
            ByteLength = (byte)(bits & 0x1F);
            HasSign = (bits & 0x20) > 0;
            IsWritable = (bits & 0x40) > 0;
            IsArray = (bits & 0x80) > 0;
            Version = version;
            
        }

        public override string ToShortString()
        {
            return Name + "(" + GetParameterType().Name + ")";
        }

        public new string ToFullString()
        {
            return $"{Name}({GetParameterType().Name}, {(IsWritable ? "rw" : "r")}): length {ByteLength}, has-sign {HasSign}, is-array {IsArray}";
        }

        public new string ToExtendedFullString()
        {
            // The id's bytes are reversed before hex formatting, so on a little-endian host the
            // most significant byte comes first.
            return $"{BitConverter.GetBytes(Id).Reverse().ToArray().ToHexString(" ")} {ToFullString()}";
        }

        //ParameterTypeDescription
        ProtocolVersion IParameterTypeDescription.Version => base.Version;
        /// <summary>
        /// Explicit interface members forward to the base-class values the constructor set.
        /// </summary>
        uint IParameterTypeDescription.Id => base.Id;
        int IParameterTypeDescription.ByteLength => base.ByteLength;
        bool IParameterTypeDescription.HasSign => base.HasSign;
        bool IParameterTypeDescription.IsWritable => base.IsWritable;
        bool IParameterTypeDescription.IsArray => base.IsArray;

        Type IParameterTypeDescription.GetParameterType() => base.GetParameterType();

        Type IParameterTypeDescription.GetParameterElementType() => base.GetParameterElementType();


    }
}
