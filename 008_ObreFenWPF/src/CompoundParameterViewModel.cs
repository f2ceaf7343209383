/*
 * Presents one numeric parameter of type T as a ulong split into bit fields, one editable part per
 * mapping rule. FillInnerParameters cuts the current value into parts with a mask and shift.
 * Reading the value goes the other way: CombineInnerValues writes each part back over the stored
 * value. Every value change, whether from the UI or from a new source, rebuilds the parts so they
 * match the stored bits. Conversions to bytes go through the source contract after converting the
 * ulong back to T.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;
using ObreFen.Common.Extensions;

namespace ObreFen.WPF
{
    public class CompoundParameterViewModel<T> : ParameterViewModelBase<T, ulong> where T : struct
    {
        private IParameterContract<T> _source;
        private readonly ICompoundParameterMapping _mappingRule;
        private readonly Func<ByteBuffer, T> _fromBytesToValueConverter;

        private IList<ICompoundParameterPartViewModel> _innerParameters;

        public CompoundParameterViewModel(
            IParameterContractBase parameterSource,
            ICompoundParameterMapping mappingRule)
            : base(parameterSource)
        {
            _mappingRule = mappingRule;
            FillInnerParameters(mappingRule);
            _fromBytesToValueConverter = ValueConvertersStorage.Instance.GetConverterToValue<T>();
        }

        private void FillInnerParameters(ICompoundParameterMapping mappingRule)
        {
            var innerParameters = new List<ICompoundParameterPartViewModel>();
            // Uses the cached value once initialized. Otherwise it reads through the Value
            // property.
            ulong value = _initialized ? _value : Value;
            foreach (ICompoundParameterMappingRule rule in mappingRule.Rules)
            {
                var mask = rule.Length.GetMask(rule.Offset);
                // The mask is applied before the shift, so it sits at the field's offset. For
                // example, with offset 4 and a mask of 0xF0, a value of 0xAB gives (0xAB & 0xF0)
                // >> 4 = 0xA.
                ulong valueToDisplay = (value & mask) >> rule.Offset;
                Type type = typeof(CompoundParameterPartViewModel<>);
                // The part's generic type argument comes from the rule's editing type. Every such
                // type must allow CompoundParameterPartViewModel<> to be built from a (rule,
                // ulong) pair.
                Type genericType = rule.UIDescr.EditorParameters.EditingType;
                ICompoundParameterPartViewModel part
                    = (ICompoundParameterPartViewModel)Activator.CreateInstance(
                        type.MakeGenericType(new Type[] { genericType }), new object[] { rule, valueToDisplay });
                innerParameters.Add(part);
            }
            InnerParameters = innerParameters;
        }

        public IList<ICompoundParameterPartViewModel> InnerParameters 
        {
            get => _innerParameters;
            private set => SetField(ref _innerParameters, value);
        }

        /// <summary>
        /// Convert.ChangeType throws OverflowException if the ulong does not fit in T, for example
        /// 300 when T is byte.
        /// </summary>
        public override byte[] ConvertValueToBytes(ulong value) => _source.ConvertValueToBytes((T)Convert.ChangeType(value, typeof(T)));

        public override byte[] ConvertValueToBytes(object value)
        {
            // Any value that is not a boxed T, such as a boxed ulong when T is int, yields null
            // rather than bytes.
            if (value is T valueT)
            {
                return _source.ConvertValueToBytes(valueT);
            }
            return null;
        }

        public override bool SetValueFromSource(IParameterContractBase newSource)
        {
            // A source with a different type description or element type is refused, and the
            // current value and parts are left as they are.
            if (!newSource.TypeDescr.Equals(_source.TypeDescr) || !(newSource is IParameterContract<T>))
            {
                return false;
            }
            var sourceT = (newSource as IParameterContract<T>);
            T value = sourceT.Value;
            Value = Convert.ToUInt64(value);
            // Re-slices the new value so the parts show the fields of the incoming source value.
            FillInnerParameters(_mappingRule);
            return true;
        }

        public override byte[] ToBytes() => _source.ConvertValueToBytes((T)Convert.ChangeType(Value, typeof(T)));

        protected override Array GetRange() => new T[] { };

        protected override void FillRange(bool reset)
        {
        }

        protected override ulong GetValueFromSource()
        {
            return Convert.ToUInt64(_source.Value);
        }

        public override void SetSource(IParameterContractBase parameterSource)
        {
            _source = (IParameterContract<T>)parameterSource;
            UIDescr = parameterSource.UIDescr;
            _parameterTypeDescription = parameterSource.TypeDescr;
        }

        public override bool IsCompound() => _source.IsCompound();

        protected override ulong GetValueInternal()
        {
            bool mappingPresents = InnerParameters != null && InnerParameters.Any();
            // The source is read only on the first access. Later reads use the cached _value.
            if (!_initialized)
            {
                _value = GetValueFromSource();
                _initialized = true;
            }

            if (!mappingPresents)
            {
                return _value;
            }

            return CombineInnerValues();
        }

        /// <summary>
        /// Starts from the stored value, so bits outside every rule keep their stored state. Each
        /// part first clears its field and then ORs in its own value. Example: stored 0xAB, mask
        /// 0xF0, part value 3 at offset 4 gives (0xAB &amp; ~0xF0) | 0x30 = 0x3B.
        /// </summary>
        private ulong CombineInnerValues()
        {
            ulong result = _initialized ? _value : GetValueFromSource();
            foreach (ICompoundParameterPartViewModel part in InnerParameters)
            {
                var clearMask = ~part.Mask;
                var shiftedValue = (ulong)(part.ValueInt << part.MappingRule.Offset);
                result = ((result & clearMask) | shiftedValue);
            }
            return result;
        }

        protected override void SetValueInternal(ulong value)
        {
            base.SetValueInternal(value);
            // Rebuilds the parts after a new value is stored. Otherwise the next read would
            // combine the old parts over the new value and bring their old fields back.
            FillInnerParameters(_mappingRule);
        }

        public override string GetLocalizedTitle()
        {
            return "";
        }

        public override object GetValue()
        {
            return CombineInnerValues();
        }
    }
}
