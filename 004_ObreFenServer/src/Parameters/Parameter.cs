/*
 * Holds a single scalar parameter value of type T. Its converters are fetched once per instance
 * from the shared ValueConvertersStorage. SetValueInner decodes only when the byte size matches
 * the type description's length, and ToBytes and ConvertValueToBytes encode. IsValueEquals decodes
 * incoming bytes to compare them with the current Value without changing it.
 */
using ObreFen.Common;
using System;

namespace ObreFen.Server.Parameters
{
    internal class Parameter<T> : ParameterBase, IParameterContract<T>
    {

        public T Value { get; private set; }
        protected Func<ByteBuffer, T> _fromBytesToValue;
        protected Func<T, byte[]> _fromValueToBytes;
        public Parameter(IParameterTypeDescription typeDescr, byte index, ParametersIdentity.ParametersGroupContainerType group, DeviceType deviceType, IsFirmwareVersionHigherDelegate isFirmwareHigherDelegate, CompoundParameterAttribute compoundAttribute)
            : base(typeDescr, index, @group, deviceType, isFirmwareHigherDelegate, compoundAttribute)
        {
            SetConverters();
        }

        protected void SetConverters()
        {
            _fromBytesToValue = ValueConvertersStorage.Instance.GetConverterToValue<T>();
            _fromValueToBytes = ValueConvertersStorage.Instance.GetConverterToBytes<T>();
        }

        public override byte[] ToBytes()
        {
            return _fromValueToBytes(Value);
        }

        protected override void SetValueInner(byte[] buff, int valueSize)
        {
            // A size other than TypeDescr.ByteLength leaves Value unchanged, but the base SetValue
            // still keeps the raw bytes and raises ValueChanged.
            if (valueSize != TypeDescr.ByteLength)
                return;
            var byteBuff = new ByteBuffer(buff);
            Value = _fromBytesToValue(byteBuff);
        }

        #region From value
        public byte[] ConvertValueToBytes(T value)
        {
            return _fromValueToBytes(value);
        }

        public override bool IsValueEquals(byte[] bytes, int valueSize)
        {
            // valueSize is ignored here; the bytes are decoded and compared with Value through T's
            // Equals.
            return _fromBytesToValue(new ByteBuffer(bytes)).Equals(Value);
        }
        #endregion

        #region system override

        public override bool Equals(object obj)
        {
            var p = obj as Parameter<T>;
            if (p == null)
                return false;
            // The type descriptions must be equal before the values are compared through T's
            // Equals.
            return TypeDescr.Equals(p.TypeDescr) ? Value.Equals(p.Value) : false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // The Id is shown as its ParametersIdentity.Parameters name, and a null Value prints
            // "n/a".
            return $"{Index}. {(ParametersIdentity.Parameters)TypeDescr.Id}: {Value?.ToString() ?? "n/a"}";
        }
        #endregion

        #region Common
        public string ToShortString()
        {
            return $"{Index}. {TypeDescr.ToString()}: {Value?.ToString() ?? "n/a"}";
        }

        public override string ToFullString()
        {
            return $"{Index}. {TypeDescr.ToFullString()}: {Value?.ToString() ?? "n/a"}";
        }
        public override string ToExtendedFullString()
        {
            // Uses the type description's extended form, which for ParameterTypeDescription also
            // includes the id in hex.
            return $"{Index}. {TypeDescr.ToExtendedFullString()}: {Value?.ToString() ?? "n/a"}";
        }

        public override string ToValueString()
        {
            var str = Value?.ToString() ?? "n/a";
            return $"{str}";
        }

        public override ParameterBase CloneWithoutValue()
        {
            // Copies the identity, group, device type, firmware check and compound attribute, but
            // leaves Value at default(T).
            return new Parameter<T>(TypeDescr, Index, Group, DeviceType, IsFirmwareVersionHigher, _compoundAttribute);
        }
        #endregion
    }
}
