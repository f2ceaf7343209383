/*
 * View model for a single-valued parameter of comparable type T that wraps an
 * IParameterContract<T> source. SetSource binds the source and copies its UI and type
 * descriptions. FillRange reads the combo-box choices from the UI description and sets MinValue
 * and MaxValue from the first and last keys. Byte conversion and the localized title are passed to
 * the source, and read-only sources push their value changes into Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;
using ObreFen.WPF.Common;

namespace ObreFen.WPF.ViewModel.Device.Parameters
{
    internal class SimpleParameterViewModel<T> : ParameterViewModelBase<T, T>
        where T : IComparable
    {
        private IParameterContract<T> _source;
        private KeyValuePair<object, string>[] _range;

        public SimpleParameterViewModel(IParameterContractBase parameterSource)
            : base(parameterSource)
        {
            // Builds the range right after the base constructor, so it relies on UIDescr being
            // available by then; without combo-box editor parameters the range stays unset.
            FillRange(false);
        }

        #region IParameterViewModel members

        public override byte[] ConvertValueToBytes(T value)
        {
            return _source.ConvertValueToBytes(value);
        }

        public override byte[] ConvertValueToBytes(object value)
        {
            // A value of another type gives null instead of throwing.
            return value is T typedValue ? _source.ConvertValueToBytes(typedValue) : null;
        }

        public override bool IsCompound()
        {
            return false;
        }

        public override bool SetValueFromSource(IParameterContractBase newSource)
        {
            // Expects newSource to carry the same T; always reports success.
            Value = (newSource as IParameterContract<T>).Value;
            return true;
        }

        public override byte[] ToBytes()
        {
            return _source.ConvertValueToBytes(Value);
        }
        #endregion

        #region protected methods
        protected override Array GetRange()
        {
            return _range;
        }

        protected override void FillRange(bool reset)
        {
            if (!(UIDescr.EditorParameters is IComboBoxEditorParameters ep))
            {
                return;
            }

            // Keys are converted to T with Convert.ChangeType, so keys boxed as int work for a T
            // of byte. The first and last entries become the bounds, so the range needs entries
            // and their order decides the bounds.
            _range = ep.GetEditorRange(reset) as KeyValuePair<object, string>[];
            MinValue = (T)Convert.ChangeType(_range.First().Key, typeof(T));
            MaxValue = (T)Convert.ChangeType(_range.Last().Key, typeof(T));
        }

        protected override T GetValueFromSource()
        {
            return _source.Value;
        }

        public override void SetSource(IParameterContractBase parameterSource)
        {
            // Unsubscribes from the previous source so a replaced source no longer updates this
            // view model.
            if (_source != null)
            {
                _source.ValueChanged -= OnSourceValueChanged;
            }

            _source = (IParameterContract<T>)parameterSource;
            // Only read-only parameters follow source changes; writable ones are not refreshed
            // from the source.
            if (!_source.TypeDescr.IsWritable)
            {
                _source.ValueChanged += OnSourceValueChanged;
            }

            UIDescr = parameterSource.UIDescr;
            _parameterTypeDescription = parameterSource.TypeDescr;
        }

        #endregion

        private void OnSourceValueChanged(IParameterContractBase parameter)
        {
            Value = GetValueFromSource();
        }

        #region Localization

        public override string GetLocalizedTitle()
        {
            return _source.GetLocalizedTitle();
        }

        #endregion

        public override object GetValue()
        {
            return Value;
        }
    }
}
