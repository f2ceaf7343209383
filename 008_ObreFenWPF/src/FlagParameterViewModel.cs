/*
 * Presents a byte-backed flags parameter as a list of selectable items, one per entry of the
 * editor range, so a combo box can toggle individual bits. FillRange builds the items and marks
 * them from the source value. The value is read back by OR-ing the ByteValue of every selected
 * item, which GetValueInternal, GetValue and GetHasChanges each do. Items flagged as always
 * selected are read-only, so they keep their selection and SetItemsSelected cannot clear them.
 * Conversions between the byte and V go through the converter, and a default enum converter is
 * built by reflection when the editor parameters supply none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;
using ObreFen.WPF.Common;

namespace ObreFen.WPF
{
    public partial class FlagParameterViewModel<V> : ParameterViewModelBase<Byte, V> where V : Enum
    {
        private IParameterContract<byte> _source;
        private readonly IParameterValueConverter<byte, V> _converter;
        private readonly ComboBoxFlagsBasedEditorParameters<V> _editorParams;
        /// <summary>
        /// Items for the current range, rebuilt each time FillRange runs; their selection state is
        /// the editor's working value until it is converted back to bytes.
        /// </summary>
        private SelectedObjectViewModel[] _range;

        public string DisplayValue
        {
            get { return GetDisplayValue(); }
        }

        public FlagParameterViewModel(IParameterContractBase parameterSource)
            : base(parameterSource)
        {
            // A converter of the wrong type in the editor parameters is treated like a missing one
            // and replaced by the default enum converter.
            _converter = parameterSource.UIDescr.EditorParameters.ValueConverter
                             as IParameterValueConverter<byte, V> ?? CreateDefaultConverter();
            _editorParams = parameterSource.UIDescr.EditorParameters as ComboBoxFlagsBasedEditorParameters<V>;
            FillRange(false);
        }


        public override void SetSource(IParameterContractBase parameterSource)
        {

            // The cast requires a byte-typed contract; any other contract type throws
            // InvalidCastException here.
            _source = (IParameterContract<byte>)parameterSource;
            UIDescr = parameterSource.UIDescr;
            _parameterTypeDescription = parameterSource.TypeDescr;
        }

        protected override void FillRange(bool reset)
        {
            if (!typeof(V).IsEnum)
            {
                _range = new SelectedObjectViewModel[0];
            }
            var model = new List<SelectedObjectViewModel>();
            // reset is passed on to the editor parameters; HandleLocalizationChanged passes true
            // so that a localization change rebuilds the range.
            var values = _editorParams.GetEditorRange(reset);
            var encodedValue = _source.Value;
            var alwaysSelectedValue = _editorParams.AlwaysSelectedValue;
            foreach (KeyValuePair<object, string> item in values)
            {
                // An item is read-only and preselected only when the always-selected value is
                // nonzero and its hash code equals that of the item key; a zero value marks no
                // item.
                var alwaysSelected = Convert.ToInt64(alwaysSelectedValue) != 0 && alwaysSelectedValue.GetHashCode() == item.Key.GetHashCode();
                var modelItem = new SelectedObjectViewModel(item.Key, item.Value, alwaysSelected);
                // Each item reports its own toggles through RangeItem_SelectedChanged.
                modelItem.SelectedChanged += RangeItem_SelectedChanged;
                model.Add(modelItem);
            }
            _range = model.ToArray();
            // Selection is restored from the source value, not from the items being replaced, so a
            // rebuild shows the stored value.
            SetItemsSelected(encodedValue);
        }

        protected override Array GetRange()
        {
            return _range;
        }

        protected override V GetValueFromSource()
        {
            return _converter.Convert(_source.Value);
        }

        protected override V GetValueInternal()
        {
            // Example: selected items with ByteValue 1 and 4 give 5.
            byte newValue = 0;
            foreach (var item in _range)
            {
                if (item.IsSelected)
                {
                    newValue |= item.ByteValue;
                }
            }
            // Unboxing the byte straight to V only succeeds when V's underlying type is byte.
            return (V)(object)newValue;
        }

        public override byte[] ToBytes()
        {
            return _source.ConvertValueToBytes(_converter.ConvertBack(Value));
        }

        public override byte[] ConvertValueToBytes(V value)
        {
            return _source.ConvertValueToBytes(_converter.ConvertBack(value));
        }

        public override byte[] ConvertValueToBytes(object value)
        {

            if (value is V)
            {
                var val = (V)(object)value;
                return _source.ConvertValueToBytes(_converter.ConvertBack(val));
            }
            // Values of any type other than V yield null rather than bytes.
            return null;
        }

        private IParameterValueConverter<byte, V> CreateDefaultConverter()
        {
            // Builds EnumByteParameterValueConverter<V> at run time because V is known only as a
            // type parameter.
            var converterType = typeof(EnumByteParameterValueConverter<>).MakeGenericType(new[] { typeof(V) });
            return (IParameterValueConverter<byte, V>)Activator.CreateInstance(converterType);
        }

        public override bool SetValueFromSource(IParameterContractBase newSource)
        {
            // Both branches need the same type description as the current source. A V-typed
            // contract is tried before a byte-typed one, and anything else returns false without
            // touching the selection.
            if (newSource.TypeDescr.Equals(_source.TypeDescr) && newSource is IParameterContract<V> typedSource)
            {
                SetItemsSelected(typedSource.Value);
                return true;
            }
            if (newSource.TypeDescr.Equals(_source.TypeDescr) && newSource is IParameterContract<byte> byteSource)
            {
                SetItemsSelected(byteSource.Value);
                return true;
            }
            return false;
        }

        public override void SetValue(V value)
        {
            SetItemsSelected(value);
        }

        private void SetItemsSelected(V value)
        {
            var newValue = (byte)(object)value;
            SetItemsSelected(newValue);
        }

        private void SetItemsSelected(byte newValue)
        {
            foreach (var item in _range)
            {
                // A bit overlap selects the item, and the equality test covers an item whose
                // ByteValue is 0, which is selected only when the whole value is 0. Example: value
                // 5 with items 1, 2 and 4 selects 1 and 4. Read-only items ignore the assignment
                // and stay selected.
                if ((newValue & item.ByteValue) != 0 || newValue == item.ByteValue)
                {
                    item.IsSelected = true;
                    continue;
                }
                item.IsSelected = false;
            }
        }

        protected override bool GetHasChanges()
        {
            byte currentValue = 0;
            foreach (var item in _range)
            {
                if (item.IsSelected)
                {
                    currentValue |= item.ByteValue;
                }
            }

            var sourceValue = _source.Value;
            // A read-only parameter never reports changes, whatever the selection.
            return !IsReadOnly && currentValue != sourceValue;
        }

        protected override void HandleLocalizationChanged()
        {
            FillRange(true);
        }

        private string GetDisplayValue()
        {
            // Types are matched by name, so any V named TeamMask gets the short form: each
            // selected title contributes only its first character, e.g. titles Alpha and Bravo
            // give "A; B".
            if (typeof(V).Name == typeof(TeamMask).Name)
            {
                return string.Join("; ", _range.Where(x => x.IsSelected).Select(x => (x.Title[0])));
            }
            return string.Join("; ", _range.Where(x => x.IsSelected).Select(x => x.Title));
        }

        public override string ToString()
        {
            return DisplayValue;
        }

        public override bool IsCompound()
        {
            return _source.IsCompound();
        }

        public override string GetLocalizedTitle()
        {
            return _source.GetLocalizedTitle();
        }

        public override object GetValue()
        {
            byte newValue = 0;
            foreach (var item in _range)
            {
                if (item.IsSelected)
                {
                    newValue |= item.ByteValue;
                }
            }
            return newValue;
        }

        public class SelectedObjectViewModel : BaseViewModel
        {
            private bool _isSelected;
            public bool IsSelected
            {
                get => _isSelected;
                set
                {
                    // Unchanged values raise nothing, and read-only items cannot be changed at
                    // all, so the selected state they get in the constructor holds for their
                    // lifetime.
                    if (value == _isSelected || IsReadOnly)
                    {
                        return;
                    }
                    _isSelected = value;
                    OnPropertyChanged();
                    SelectedChanged?.Invoke(_isSelected, Value);
                }
            }
            public V Value { get; }
            public byte ByteValue { get; }
            public string Title { get; }

            public bool IsReadOnly { get; }

            public event Action<bool, V> SelectedChanged;

            public SelectedObjectViewModel(object value, string title, bool readOnly)
            {
                Value = (V)value;
                // value must be a boxed V whose underlying type is byte, so that both the enum
                // unboxing and the byte unboxing succeed.
                ByteValue = (byte)value;
                Title = title;
                IsReadOnly = readOnly;
                // Read-only items start selected and the others start cleared. The field is set
                // directly, so construction raises no SelectedChanged.
                _isSelected = readOnly ? true : false;
            }

            public override string ToString()
            {
                return Title;
            }
        }
    }
}
