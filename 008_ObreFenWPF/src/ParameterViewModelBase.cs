/*
 * The view model of one device, scenario or role parameter: its value as the editor shows it (V,
 * converted from the source's T), its editor (UIDescr), range, limits and read-only state, and
 * whether it differs from its source. A parameter view model is itself a parameter contract, so
 * it can be written to a device or copied into another view model. A value set raises ValueChanged
 * with the parameter, as device parameters do when the device reports a new value.
 */
global using ParameterIdentification = ObreFen.Common.ParametersIdentity.Parameters;
global using SlotParametersGroupType = ObreFen.Common.ParametersIdentity.ParametersGroupContainerType;
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;
using ObreFen.WPF.Common;

namespace ObreFen.WPF
{
    /// <summary>How a parameter is edited: its editor and, for a compound parameter, the parts packed in it.</summary>
    public class UIDescr
    {
        /// <summary>
        /// Holds the editor and the optional compound mapping exactly as given, with no null
        /// checks, so EditorParameters may be null; ParameterViewModelBase.EditorParameters and
        /// ParameterViewModel's combo box check both allow for that.
        /// </summary>
        public UIDescr(IEditorParameters editorParameters, ICompoundParameterMapping compoundMapping = null)
        {
            EditorParameters = editorParameters;
            CompoundMapping = compoundMapping;
        }

        public IEditorParameters EditorParameters { get; }

        public ICompoundParameterMapping CompoundMapping { get; }
    }

    public static class ParameterContractExtension
    {
        extension(IParameterContractBase parameter)
        {
            // A new UIDescr is built on every read. ParameterUIDescriptions.Create picks the
            // editor from the parameter's identity and type description, so two reads return two
            // distinct objects, neither with a compound mapping.
            public UIDescr UIDescr => ParameterUIDescriptions.Create(parameter);

            public ParameterIdentification ParameterIdentification => parameter.ParameterType;
        }

        /// <summary>
        /// The title is the description attached to the parameter's ParameterType enum value.
        /// ParameterViewModelBase.GetLocalizedTitle does the same lookup on its own ParameterType.
        /// </summary>
        public static string GetLocalizedTitle(this IParameterContractBase parameter)
        {
            return LocalizationHelper.GetEnumDescription(parameter.ParameterType);
        }
    }

    public interface IParameterViewModelBase : IParameterContractBase, IDisposable
    {
        UIDescr UIDescr { get; }
        bool HasChanges { get; }
        bool IsReadOnly { get; }
        bool IsVisible { get; set; }
        bool SetValueFromSource(IParameterContractBase newSource);
        void SetSource(IParameterContractBase parameterSource);
        byte[] ConvertValueToBytes(object value);
        object GetValue();
        string GetLocalizedTitle();
    }

    public interface IParameterViewModelBase<V> : IParameterViewModelBase, IParameterContract<V>
    {
        /// <summary>
        /// Hides the inherited Value with a settable one, so bindings and callers can write the
        /// editor-side value V.
        /// </summary>
        new V Value { get; set; }
        void SetValue(V value);
        void ExcludeValue(V value);
    }

    /// <summary>
    /// T is the source's value type and V is the editor's. Derived classes supply the link to the
    /// source: SetSource, GetValueFromSource, range filling and byte conversion. This base owns the
    /// cached value, change notification, exclusions and the read-only and has-changes logic.
    /// </summary>
    public abstract class ParameterViewModelBase<T, V> : LocalizedBaseViewModel, IParameterViewModelBase<V>
    {
        protected IParameterTypeDescription _parameterTypeDescription;
        protected V _value;
        protected bool _initialized;
        private readonly List<V> _excludedValues = new List<V>();
        private V _minValue;
        private V _maxValue;
        private bool _isVisible = true;

        /// <summary>
        /// SetSource runs here, inside the base constructor, before any derived constructor body.
        /// An override can therefore rely only on the source it is handed. ParameterViewModel fills
        /// its range afterwards, in its own constructor.
        /// </summary>
        protected ParameterViewModelBase(IParameterContractBase parameterSource)
        {
            Index = parameterSource.Index;
            Group = parameterSource.Group;
            DeviceType = parameterSource.DeviceType;
            SetSource(parameterSource);
        }

        /// <summary>
        /// Built without a source, Index, Group and DeviceType keep their defaults and the type
        /// description stays null. ParameterType then reads as 0 and IsReadOnly as true until a
        /// subclass sets them.
        /// </summary>
        protected ParameterViewModelBase(UIDescr uiDescr)
        {
            UIDescr = uiDescr;
        }

        protected ParameterViewModelBase(IEditorParameters editorParameters) : this(new UIDescr(editorParameters))
        {
        }

        public event Action<IParameterContractBase> ValueChanged;

        public UIDescr UIDescr { get; protected set; }

        public IEditorParameters EditorParameters => UIDescr?.EditorParameters;

        public IParameterTypeDescription TypeDescr => _parameterTypeDescription;

        public byte Index { get; }

        public ParametersIdentity.ParametersGroupContainerType Group { get; }

        public DeviceType DeviceType { get; }

        /// <summary>
        /// Falls back to 0 when no type description has been set.
        /// </summary>
        public ParameterIdentification ParameterType => (ParameterIdentification)(_parameterTypeDescription?.Id ?? 0);

        public string Title => GetLocalizedTitle();

        /// <summary>
        /// Reads go through GetValueInternal, which loads from the source on the first read. Writes
        /// go through SetValue and its equality check.
        /// </summary>
        public V Value
        {
            get => GetValueInternal();
            set => SetValue(value);
        }

        public V MinValue
        {
            get => _minValue;
            protected set => SetField(ref _minValue, value);
        }

        public V MaxValue
        {
            get => _maxValue;
            protected set => SetField(ref _maxValue, value);
        }

        /// <summary>The editor's choices less the values excluded with ExcludeValue.</summary>
        public Array Range
        {
            get
            {
                var range = GetRange();
                // When nothing is excluded, the editor's own array is returned as is. Otherwise a
                // new filtered array is built on every read.
                if (range == null || _excludedValues.Count == 0)
                {
                    return range;
                }

                // Only KeyValuePair<object, string> entries survive, and an entry is dropped when
                // its boxed key equals any excluded value. For example, keys 0, 1, 2, 3 with 2
                // excluded give three entries. A key and an excluded value must have the same
                // runtime type to match.
                return range.OfType<KeyValuePair<object, string>>().Where(x => !_excludedValues.Any(v => Equals(x.Key, v))).ToArray();
            }
        }

        public bool IsReadOnly => GetIsReadOnly();

        public bool HasChanges => GetHasChanges();

        public bool IsVisible
        {
            get => _isVisible;
            set => SetField(ref _isVisible, value);
        }

        public virtual void SetValue(V value)
        {
            // Reading Value here performs the lazy load from the source if it has not happened
            // yet. An equal value returns early, so setting the current value again raises no
            // notification.
            if (EqualityComparer<V>.Default.Equals(Value, value))
            {
                return;
            }

            SetValueInternal(value);
            NotifyValueChanged();
        }

        public void ExcludeValue(V value)
        {
            // Duplicates are kept, nothing ever removes an exclusion, and listeners of Range are
            // told to read it again.
            _excludedValues.Add(value);
            OnPropertyChanged(nameof(Range));
        }

        /// <summary>
        /// Value and HasChanges are announced before ValueChanged fires with this view model as its
        /// argument, so handlers already see the new value stored.
        /// </summary>
        protected void NotifyValueChanged()
        {
            OnPropertyChanged(nameof(Value));
            OnPropertyChanged(nameof(HasChanges));
            ValueChanged?.Invoke(this);
        }

        protected virtual V GetValueInternal()
        {
            // The first read caches the converted source value. Later reads return the cache, so
            // later source changes are seen only when a subclass pushes them in through Value.
            if (!_initialized)
            {
                _value = GetValueFromSource();
                _initialized = true;
            }

            return _value;
        }

        protected virtual void SetValueInternal(V value)
        {
            _value = value;
            // Marks the value initialized so that a later read does not replace the user's value
            // with the source's.
            _initialized = true;
        }

        protected virtual bool GetIsReadOnly()
        {
            // A missing type description counts as read-only.
            return _parameterTypeDescription == null || !_parameterTypeDescription.IsWritable;
        }

        protected virtual bool GetHasChanges()
        {
            // A read-only parameter never reports changes. Otherwise every read compares the
            // current value with a fresh conversion of the source value.
            return !IsReadOnly && !EqualityComparer<V>.Default.Equals(Value, GetValueFromSource());
        }

        public virtual byte[] ConvertValueToBytes(object value)
        {
            // Null, or a value of any other type, gives null rather than an exception.
            return value is V typedValue ? ConvertValueToBytes(typedValue) : null;
        }

        public virtual string GetLocalizedTitle()
        {
            return LocalizationHelper.GetEnumDescription(ParameterType);
        }

        public virtual object GetValue()
        {
            return Value;
        }

        public virtual string ToValueString()
        {
            // A null value shows as an empty string.
            return Value?.ToString() ?? "";
        }

        public abstract byte[] ConvertValueToBytes(V value);

        public abstract bool SetValueFromSource(IParameterContractBase newSource);

        public abstract byte[] ToBytes();

        public abstract void SetSource(IParameterContractBase parameterSource);

        public abstract bool IsCompound();

        protected abstract Array GetRange();

        protected abstract void FillRange(bool reset);

        protected abstract V GetValueFromSource();
    }
}
