/*
 * The view model of a plain parameter: the source's value (T) shown through the editor's value
 * converter as V (without a converter T and V are the same type), with a combo box editor's choices
 * as its range. A read-only parameter follows its source's value changes; a writable one keeps
 * what the user set until it is written. ArrayParameterViewModel edits an array parameter (a name,
 * a serial number) as one value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;
using ObreFen.WPF.Common;

namespace ObreFen.WPF
{
    public class ParameterViewModel<T, V> : ParameterViewModelBase<T, V> where V : IComparable
    {
        private IParameterContract<T> _source;
        private IParameterValueConverter<T, V> _converter;
        private KeyValuePair<object, string>[] _range;

        public ParameterViewModel(IParameterContractBase parameterSource)
            : base(parameterSource)
        {
            FillRange(false);
        }

        private V Convert(T value) => _converter != null ? _converter.Convert(value) : (V)(object)value;

        private T ConvertBack(V value) => _converter != null ? _converter.ConvertBack(value) : (T)(object)value;

        public override void SetSource(IParameterContractBase parameterSource)
        {
            if (_source != null)
            {
                _source.ValueChanged -= OnSourceValueChanged;
            }

            _source = (IParameterContract<T>)parameterSource;
            if (!_source.TypeDescr.IsWritable)
            {
                _source.ValueChanged += OnSourceValueChanged;
            }

            UIDescr = parameterSource.UIDescr;
            _converter = UIDescr.EditorParameters?.ValueConverter as IParameterValueConverter<T, V>;
            _parameterTypeDescription = parameterSource.TypeDescr;
        }

        private void OnSourceValueChanged(IParameterContractBase parameter)
        {
            Value = GetValueFromSource();
        }

        protected override V GetValueFromSource() => Convert(_source.Value);

        public override bool SetValueFromSource(IParameterContractBase newSource)
        {
            if (newSource is IParameterContract<V> model)
            {
                Value = model.Value;
                return true;
            }

            if (newSource is IParameterContract<T> source)
            {
                Value = Convert(source.Value);
                return true;
            }

            return false;
        }

        public override byte[] ConvertValueToBytes(V value) => _source.ConvertValueToBytes(ConvertBack(value));

        public override byte[] ToBytes() => ConvertValueToBytes(Value);

        public override bool IsCompound() => _source.IsCompound();

        public override string GetLocalizedTitle() => _source.GetLocalizedTitle();

        protected override Array GetRange() => _range;

        protected override void FillRange(bool reset)
        {
            if (!(UIDescr.EditorParameters is IComboBoxEditorParameters editorParameters))
            {
                return;
            }

            _range = editorParameters.GetEditorRange(reset) as KeyValuePair<object, string>[];
            MinValue = (V)_range.First().Key;
            MaxValue = (V)_range.Last().Key;
        }

        protected override void HandleLocalizationChanged()
        {
            FillRange(true);
        }
    }

    public class ArrayParameterViewModel<V> : ParameterViewModel<Array, V> where V : IComparable
    {
        public ArrayParameterViewModel(IParameterContractBase parameterSource)
            : base(parameterSource)
        {
        }
    }
}
