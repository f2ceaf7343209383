/*
 * Describes the type of one device parameter: its id, element byte length, sign, array flag,
 * writability and protocol version. It also maps that description to a .NET Type. Derived classes
 * set the properties through protected setters and supply ToShortString, which ToString returns.
 * Equality is checked against any IParameterTypeDescription on id, byte length, sign and array
 * flag, and subclasses can add checks through EqualsSpecific.
 */
using System;

namespace ObreFen.Common
{
    /// <summary>
    /// Common implementation for parameter type description.
    /// </summary>
    public abstract class ParameterTypeDescriptionBase
    {
        /// <summary>
        /// Identifier of parameter type. This number MUST be unique in one type of parameters. For example (all system parameters shared the same type) unique number for each parameter.
        /// </summary>
        public uint Id
        {
            get;
            protected set;
        }

        /// <summary>
        /// The length of one signle element od type. This length in bytes. 
        /// For example: if this is array of uint. Data Length will be - 4. ((32 bit == 4 byte) * 1) * ArrayLength
        /// </summary>
        public int ByteLength
        {
            get;
            protected set;
        }

        /// <summary>
        /// If this element has the sign or no.
        /// </summary>
        public bool HasSign
        {
            get;
            protected set;
        }

        /// <summary>
        /// Is this parameter can be changed from the ProtocolManager.
        /// </summary>
        public bool IsWritable
        {
            get;
            protected set;
        }

        /// <summary>
        /// Whether the parameter is an array.
        /// </summary>
        public bool IsArray
        {
            get;
            protected set;
        }

        /// <summary>
        /// Version of parameter
        /// </summary>
        public ProtocolVersion Version
        {
            get;
            protected set;
        }

        /// <summary>
        /// Get parameter element type
        /// </summary>
        public Type GetParameterElementType()
        {
            // Only lengths 1, 2, 4 and 16 get their own type; any other length, such as 0, 3 or 8,
            // falls back to byte. For example, ByteLength 2 with HasSign false gives ushort.
            switch (this.ByteLength)
            {
                case 1: return this.HasSign ? typeof(sbyte) : typeof(byte);
                case 2: return this.HasSign ? typeof(short) : typeof(ushort);
                case 4: return this.HasSign ? typeof(int) : typeof(uint);
                // A 16-byte element is always a Guid, whatever HasSign says.
                case 16: return typeof(Guid);
                default: return typeof(byte);
            }
        }

        /// <summary>
        /// Parameter type.
        /// </summary>
        public Type GetParameterType()
        {
            var parameterElementType = GetParameterElementType();

            // ByteLength describes one element, not the whole array: ByteLength 4, HasSign true
            // and IsArray true give int[].
            if (this.IsArray)
                return parameterElementType.MakeArrayType();
            
            return parameterElementType;
        }
        
        public override bool Equals(object obj)
        {
            // Comparison goes through the interface, so any implementer can compare equal; null or
            // an object without the interface gives false.
            var parameterTypeDescriptionObj = obj as IParameterTypeDescription;

            if (parameterTypeDescriptionObj == null)
                return false;

            // EqualsSpecific runs last, only after the shared fields already match, so an override
            // only has to check its own data.
            return this.Id == parameterTypeDescriptionObj.Id
                && this.ByteLength == parameterTypeDescriptionObj.ByteLength
                && this.HasSign == parameterTypeDescriptionObj.HasSign
                && this.IsArray == parameterTypeDescriptionObj.IsArray
                && this.EqualsSpecific(parameterTypeDescriptionObj);
        }

        /// <summary>
        /// Check another object
        /// </summary>
        protected virtual bool EqualsSpecific(IParameterTypeDescription obj)
        {
            // The base version adds no further condition; an override can narrow equality for a
            // subclass.
            return true;
        }

        public override int GetHashCode()
        {
            // Each following step multiplies the running value by the same constant and adds one
            // field's hash, so both the values and their order shape the result.
            var hashCode = 
                       -678786618;
            hashCode = hashCode * -1521134295 + this.Id.GetHashCode();
            hashCode = hashCode * -1521134295 + this.ByteLength.GetHashCode();
            hashCode = hashCode * -1521134295 + this.HasSign.GetHashCode();
            hashCode = hashCode * -1521134295 + this.IsArray.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            // Display text always comes from the subclass's ToShortString.
            return ToShortString();
        }

        /// <summary>
        /// Full description for this parameter type
        /// </summary>
        /// <returns>Description string</returns>
        public abstract string ToShortString();
    }
}
