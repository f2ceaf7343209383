/*
 * Holds a parameter whose value is an array of V elements and converts it to and from wire bytes.
 * At construction, single-element converters are found by reflection in BitConverterEx and
 * compiled into delegates. SetValueInner uses the decoder to fill Value element by element, and
 * ToBytes and ConvertValueToBytes concatenate the encoded elements. IsValueEquals decodes incoming
 * bytes the same way to compare them without replacing Value. The string methods print char arrays
 * as plain text and other arrays as bracketed lists.
 */
using ObreFen.Common;
using ObreFen.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace ObreFen.Server.Parameters
{
    internal class ArrayParameter<V> : ParameterBase, IParameterContract<Array>
    {
        /// <summary>
        /// Decodes one element from the buffer. It is compiled once in SetConverters and shared by
        /// SetValueInner and IsValueEquals.
        /// </summary>
        protected Func<ByteBuffer, V> _fromBytesToValue;
        protected Func<V, byte[]> _fromValueToBytes;

        public Array Value { get; private set; }

        #region Ctors
        public ArrayParameter(IParameterTypeDescription typeDescr, byte index, ParametersIdentity.ParametersGroupContainerType group, DeviceType deviceType, IsFirmwareVersionHigherDelegate isFirmwareHigherDelegate, CompoundParameterAttribute compoundAttribute)
            : base(typeDescr, index, @group, deviceType, isFirmwareHigherDelegate, compoundAttribute)
        {
            SetConverters();
        }
        #endregion

        #region Protected

        protected void SetConverters()
        {
            // The element type comes from the type description and must match V, because
            // Expression.Lambda below rejects a body whose type differs from the delegate's return
            // type.
            var type = TypeDescr.GetParameterElementType();

            // Picks the first public BitConverterEx method that takes only a ByteBuffer and
            // returns the element type. If several methods match, the order from GetMethods
            // decides.
            var valueMethod = typeof(BitConverterEx).GetMethods().Where(x => x.ReturnType == type && x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType == typeof(ByteBuffer)).FirstOrDefault();
            if (valueMethod == null)
                throw new ArgumentException();

            var p1 = Expression.Parameter(typeof(ByteBuffer));
    
            var fuc = Expression.Call(valueMethod, p1);
            // The lambda's parameter list is taken from the call's arguments, which hold only p1.
            // Compiling here means later reads need no reflection.
            _fromBytesToValue = Expression.Lambda<Func<ByteBuffer, V>>(fuc, fuc.Arguments.OfType<ParameterExpression>()).Compile();

            // The same kind of lookup for encoding: a method that takes the element type and
            // returns byte[].
            var fromValueMethod = typeof(BitConverterEx).GetMethods().Where(x => x.ReturnType == typeof(byte[]) && x.GetParameters().Length == 1 && x.GetParameters().First().ParameterType == type).FirstOrDefault();
            if (fromValueMethod == null)
                throw new ArgumentException("Unrecognizable paarameter description");

            var p = Expression.Parameter(typeof(V));
            fuc = Expression.Call(fromValueMethod, p);
            _fromValueToBytes = Expression.Lambda<Func<V, byte[]>>(fuc, fuc.Arguments.OfType<ParameterExpression>()).Compile();
        }

        #endregion

        #region Public

        public V this[int index] 
        {
            get
            {
                // An index at or past the end returns default(V) instead of throwing; for example,
                // this[5] on a 3-element Value returns default.
                if (index >= Value.Length)
                    return default(V);
                return (V)Value.GetValue(index);
            } 
        }

        public override byte[] ToBytes()
        {
            var enumerator = Value.GetEnumerator();
            List<byte> buff = new List<byte>();
            // Elements are appended in order, and the loop ends at the first null element, so
            // items after a null are not encoded.
            while(enumerator.MoveNext() && enumerator.Current != null)
            {
                buff.AddRange(_fromValueToBytes((V)enumerator.Current));
            }

            return buff.ToArray();
        }

        protected override void SetValueInner(byte[] buff, int valueSize)
        {
            var byteBuff = new ByteBuffer(buff);
            // Here valueSize is the element count, not a byte count. Each decode call reads the
            // next element from the same ByteBuffer, so 3 elements with 4-byte converters consume
            // 12 bytes.
            Value = Array.CreateInstance(typeof(V), valueSize);
            for (int i = 0; i < valueSize; ++i)
            {
                var item = _fromBytesToValue(byteBuff);
                Value.SetValue(item, i);
            }
        }

        #region System override
        public override bool Equals(object obj)
        {
            var item = obj as ArrayParameter<V>;
            if (item == null)
                return false;
            // Equal only when both type descriptions match and the elements match pairwise in
            // order, compared as boxed objects.
            return TypeDescr.Equals(item.TypeDescr) && Value.Cast<object>().SequenceEqual(item.Value.Cast<object>());
        }

        public override int GetHashCode()
        {
            // Folds element hashes with 17 and 23: for Int32 elements {1, 2}, 17*23+1 = 392, then
            // 392*23+2 = 9018.
            int hash = 17;
            foreach (var x in Value)
                hash = hash * 23 + x.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            return $"{Index}. {(ParametersIdentity.Parameters)TypeDescr.Id}: {ToValueString()}";
        }
        #endregion

        #region Common

        public string ToShortString()
        {
            // Char arrays are joined without separators so they read as text, other types print as
            // "[1; 2; 3]", and an unset Value prints "n/a".
            string value = Value == null ? "n/a" : typeof(V) == typeof(char) ? string.Join("", Value.Cast<object>()) : "[" + string.Join("; ", Value.Cast<object>()) + "]";
            return $"{Index}. {TypeDescr.ToString()}: {value}";
        }

        public override string ToFullString()
        {
            string value = Value == null ? "n/a" : typeof(V) == typeof(char) ? string.Join("", Value.Cast<object>()) : "[" + string.Join("; ", Value.Cast<object>()) + "]";
            return $"{Index}. {TypeDescr.ToFullString()}: {value}";
        }

        public override string ToValueString()
        {
            return DeviceExtension.ToString1251(Value);
        }

        public override ParameterBase CloneWithoutValue()
        {
            return new ArrayParameter<V>(TypeDescr, Index, Group, DeviceType, IsFirmwareVersionHigher, _compoundAttribute);
        }
        #endregion
        #endregion

        #region Public From Value

        public byte[] ConvertValueToBytes(Array value)
        {
            var enumerator = value.GetEnumerator();
            List<byte> buff = new List<byte>();
            while (enumerator.MoveNext() && enumerator.Current != null)
            {
                buff.AddRange(_fromValueToBytes((V)enumerator.Current));
            }

            return buff.ToArray();
        }

        public override bool IsValueEquals(byte[] bytes, int valueSize)
        {
            // A different element count rules out equality before any bytes are decoded.
            if (valueSize != Value.Length)
                return false;
            
            var byteBuff = new ByteBuffer(bytes);
            for (int i = 0; i < valueSize; ++i)
            {
                var item = _fromBytesToValue(byteBuff);
                var value = Value.GetValue(i);
                // Compares boxed values with Equals, so equal numbers of the same element type
                // match.
                if (!item.Equals(value))
                    return false;
            }
            return true;
        }

        public override string ToExtendedFullString()
        {
            return ToFullString();
        }
        #endregion

    }
}
