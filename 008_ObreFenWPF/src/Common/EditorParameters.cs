/*
 * Describes how a parameter is edited in the UI: either as a plain text box or as a combo box
 * whose items are built as key/text pairs. The combo box variants derive from
 * ComboBoxEditorParametersBase, which asks the subclass's GetRange for the item list on the first
 * request and caches it until a caller asks for a reset. The integer and duration variants step
 * from a minimum to a maximum and format each value. The enum variants read the enum's members,
 * skip those marked with RangeValueIgnoreAttribute and look up localized titles through
 * EnumExtension. Each list comes back as an array of KeyValuePair<object, string>, and
 * DisplayMemberPath "Value" and SelectedValuePath "Key" point a combo box at those pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;

namespace ObreFen.WPF.Common
{
    /// <summary>
    /// Определяет простой ввод в поле
    /// </summary>
    public class TextBoxEditorParameters : IEditorParameters
    {
        public EditorType EditorType => EditorType.TextBox;

        public Type EditingType { get; }

        public IParameterValueConverter ValueConverter { get; }

        public TextBoxEditorParameters(Type editingType, IParameterValueConverter valueConverter)
        {
            EditingType = editingType;
            ValueConverter = valueConverter;
        }
    }

    /// <summary>
    /// Определяет Combo Box с выбором значений
    /// </summary>
    public interface IComboBoxEditorParameters : IEditorParameters 
    {
        /// <summary>
        /// Returns the combo box items; passing true rebuilds them instead of returning the cached
        /// list.
        /// </summary>
        Array GetEditorRange(bool reset);
        string DisplayMemberPath { get; }
        string SelectedValuePath { get; }
    }

    /// <summary>
    /// Holds the cached item list for every combo box variant, so subclasses only have to say how
    /// the list is built.
    /// </summary>
    public abstract class ComboBoxEditorParametersBase
    {
        protected Array _range;

        protected abstract Array GetRange();
        /// <param name="reset">для устройств с динамическим обновлением списка</param>
        public Array GetEditorRange(bool reset)
        {
            // The list is built lazily on the first call and reused afterwards, so a subclass
            // whose values can change needs callers to pass reset to see new values.
            if (_range == null || reset)
                _range = GetRange();

            return _range;
        }
    }
    /// <summary>
    /// Определяет Combo Box с выбором int значений
    /// </summary>
    public class ComboBoxIntBasedEditorParameters : ComboBoxEditorParametersBase, IComboBoxEditorParameters
    {
        // ReSharper disable once InconsistentNaming
        protected readonly int _minValue;
        // ReSharper disable once InconsistentNaming
        protected readonly int _stepValue;
        // ReSharper disable once InconsistentNaming
        protected readonly int _maxValue;
        // ReSharper disable once InconsistentNaming
        protected readonly Func<int, string> _getDescription;
        // ReSharper disable once InconsistentNaming
        protected readonly string _descriptionFormat;
        // ReSharper disable once InconsistentNaming
        protected readonly int _zeroValue;
        // ReSharper disable once InconsistentNaming
        protected readonly Func<string> _getZeroText;

        /// <summary>
        /// These paths match the Key and Value properties of the KeyValuePair items that GetRange
        /// returns.
        /// </summary>
        public string DisplayMemberPath => "Value";
        public string SelectedValuePath => "Key";

        public EditorType EditorType => EditorType.ComboBox;

        public Type EditingType { get; }

        public IParameterValueConverter ValueConverter { get; }

        /// <summary>
        /// This overload leaves ValueConverter null and adds optional delegates for the zero-item
        /// text and per-value descriptions; it chains to the other constructor and then sets the
        /// delegates, which readonly fields allow inside a constructor.
        /// </summary>
        public ComboBoxIntBasedEditorParameters(Type editingType, int minValue, int maxValue, int stepValue, string descriptionFormat = null, int? zeroValue = null, Func<string> getZeroText = null, Func<int, string>getDescription = null)
            :this(editingType, minValue, maxValue, stepValue, null, descriptionFormat, zeroValue)
        {
            _getDescription = getDescription;
            _getZeroText = getZeroText;
        }

        public ComboBoxIntBasedEditorParameters(Type editingType, int minValue, int maxValue, int stepValue, IParameterValueConverter valueConverter, string descriptionFormat = null, int? zeroValue = null)
        {
            EditingType = editingType;
            ValueConverter = valueConverter;
            // A null format falls back to "{0}", which prints the plain number.
            _descriptionFormat = descriptionFormat ?? "{0}";
            _minValue = minValue;
            _maxValue = maxValue;
            _stepValue = stepValue;
            // Without an explicit zero value the minimum counts as the zero item, so getZeroText
            // replaces the first entry's text.
            _zeroValue = zeroValue ?? minValue;
        }

        protected override Array GetRange()
        {
            Dictionary<object, string> dict = new Dictionary<object, string>();

            var zeroText = _getZeroText?.Invoke();

            // Walks min, min+step, … up to and including max; e.g. min 0, max 10, step 5 gives 0,
            // 5 and 10. The step must be positive for the loop to end.
            for (var i = _minValue; i <= _maxValue; i += _stepValue)
            {
                string desc = "";

                if (i == _zeroValue)
                {
                    // The zero item shows the supplied zero text when there is one; otherwise it
                    // is described like any other value.
                    desc = zeroText ?? GetDescription(i);
                }
                else
                {
                    desc = GetDescription(i);
                }

                // Keys are converted to EditingType so that they compare equal to bound values of
                // that type; Convert.ChangeType throws OverflowException when a value does not
                // fit, e.g. 300 for byte.
                dict.Add(Convert.ChangeType(i, EditingType), desc);
            }

            return dict.ToArray();
        }

        protected string GetDescription(int item)
        {
            // A description delegate takes precedence over the format string.
            if (_getDescription != null)
            {
                return _getDescription(item);
            }

            return string.Format(_descriptionFormat, item);
        }
    }

    /// <summary>
    /// Определяет Combo Box с выбором int значений
    /// </summary>
    public class ComboBoxDamageEditorParameters : ComboBoxIntBasedEditorParameters
    {
        /// <summary>
        /// Because GetRange is overridden, the min, max and step passed here are not used to build
        /// the list; the items come from the fixed table below.
        /// </summary>
        public ComboBoxDamageEditorParameters() : base(typeof(byte), 1, 100, 0, descriptionFormat: "", zeroValue: 1)
        {
        }

        protected override Array GetRange()
        {
            byte[] predefinedValues = new byte[] { 1, 2, 4, 5, 7, 10, 15, 17, 20, 25, 30, 35, 40, 50, 75, 100 };
            Dictionary<object, string> dict = new Dictionary<object, string>();

            foreach (byte value in predefinedValues)
            {
                string desc = value.ToString();
                // Each byte value is used as its own text and converted to EditingType (byte here)
                // for the key.
                dict.Add(Convert.ChangeType(value, EditingType), desc);
            }

            return dict.ToArray();
        }
    }

    /// <summary>
    /// Определяет Combo Box с выбором значений
    /// </summary>
    public class ComboBoxEnumBasedEditorParameters : ComboBoxEditorParametersBase, IComboBoxEditorParameters
    {
        /// <summary>
        /// Stored as given and not read by GetRange.
        /// </summary>
        public object ZeroValue;
        public string DisplayMemberPath => "Value";
        public string SelectedValuePath => "Key";

        public virtual EditorType EditorType => EditorType.ComboBox;

        public Type EditingType { get; set; }

        public IParameterValueConverter ValueConverter { get; set; }

        public ComboBoxEnumBasedEditorParameters(Type editingType, IParameterValueConverter valueConverter, object zeroValue = null)
        {
            EditingType = editingType;
            ValueConverter = valueConverter;
            ZeroValue = zeroValue;
        }

        protected override Array GetRange()
        {
            // The item list is every enum member of EditingType with its localized title, built by
            // EnumExtension.GetValuesWithName.
            return EditingType.GetValuesWithName().ToArray();
        }
    }

    /// <summary>
    /// Like the enum-based variant, except that titles come from keys that include the device
    /// type's name, so a member without a title for that device is left out of the list.
    /// </summary>
    public class ComboBoxEnumDeviceBasedEditorParameters : ComboBoxEditorParametersBase, IComboBoxEditorParameters
    {
        private readonly DeviceType _deviceType;

        public string DisplayMemberPath => "Value";
        public string SelectedValuePath => "Key";

        public virtual EditorType EditorType => EditorType.ComboBox;

        public Type EditingType { get; set; }

        public IParameterValueConverter ValueConverter { get; set; }

        public ComboBoxEnumDeviceBasedEditorParameters(Type editingType, DeviceType deviceType, IParameterValueConverter valueConverter)
        {
            EditingType = editingType;
            ValueConverter = valueConverter;
            _deviceType = deviceType;
        }

        protected override Array GetRange()
        {
            return EditingType.GetValuesWithName(_deviceType.Name).ToArray();
        }
    }

    /// <summary>
    /// Определяет Combo Box с выбором значений Flags
    /// </summary>
    public class ComboBoxFlagsBasedEditorParameters<T> : ComboBoxEnumBasedEditorParameters where T : Enum
    {
        /// <summary>
        /// Stored for the flags editor; this class does not read it.
        /// </summary>
        public T[] NotAllowedToBeSingleSelected;
        public T ZeroValue;

        /// <summary>
        /// True - входной значение может меняться, но значение AlwaysSelectedValue всегда будет в выходном значении.
        /// False - входной значение может меняться, но значение AlwaysSelectedValue не будет в выходном значении.
        /// </summary>
        public T AlwaysSelectedValue { get; }
        /// <summary>
        /// Reports a flags combo box, so the UI can select several enum members instead of one; the
        /// item list comes from the inherited enum-based GetRange.
        /// </summary>
        public override EditorType EditorType => EditorType.FlagsComboBox;

        public ComboBoxFlagsBasedEditorParameters(IParameterValueConverter valueConverter, T alwaysSelectedValue, T zeroValue, params T[] notSingleSelected) : base(typeof(T), valueConverter)
        {
            AlwaysSelectedValue = alwaysSelectedValue;
            ZeroValue = zeroValue;
            NotAllowedToBeSingleSelected = notSingleSelected;
        }
    }

    public class ComboBoxOnOffEditorParameters<T> : ComboBoxEnumBasedEditorParameters
    {
        public ComboBoxOnOffEditorParameters() : base(typeof(T), null)
        {
        }

        /// <summary>
        /// Builds two items, the off value 0 and the on value 1, each converted to T and labelled
        /// with the localized Off/On titles.
        /// </summary>
        protected override Array GetRange()
        {
            const int OnValue = 1;
            const int OffValue = 0;
            Dictionary<object, string> dict = new Dictionary<object, string>();
            dict.Add(Convert.ChangeType(OffValue, typeof(T)), LocalizationHelper.OffTitle);
            dict.Add(Convert.ChangeType(OnValue, typeof(T)), LocalizationHelper.OnTitle);

            return dict.ToArray();
        }
    }
    
    /// <summary>
    /// Определяет Combo Box с выбором значений
    /// </summary>
    public class ComboBoxDurationEditorParameters : ComboBoxEditorParametersBase, IComboBoxEditorParameters
    {
        /// <summary>
        /// The duration unit: its integer value multiplies each stepped number to give
        /// milliseconds.
        /// </summary>
        private DurationParameterType _durationType;

        // ReSharper disable once InconsistentNaming
        private readonly int _minValue;
        // ReSharper disable once InconsistentNaming
        private readonly int _stepValue;
        // ReSharper disable once InconsistentNaming
        private readonly int _maxValue;
        // ReSharper disable once InconsistentNaming
        private readonly DurationParameterFormatType? _formatType;
        // ReSharper disable once InconsistentNaming
        private readonly Func<string> _getZeroText;

        public EditorType EditorType => EditorType.ComboBox;

        /// <summary>
        /// Keys are always int, the stepped numbers themselves, not TimeSpan values.
        /// </summary>
        public Type EditingType => typeof(int);

        public IParameterValueConverter ValueConverter { get; set; }

        public string DisplayMemberPath => "Value";

        public string SelectedValuePath => "Key";

        public ComboBoxDurationEditorParameters(int minValue, int maxValue, int stepValue, DurationParameterType durationType, DurationParameterFormatType? formatType, Func<string> getZeroText = null)
        {
            _durationType = durationType;
            _minValue = minValue;
            _maxValue = maxValue;
            _stepValue = stepValue;
            _formatType = formatType;
            _getZeroText = getZeroText;
        }

        protected override Array GetRange()
        {
            string descriptionFormat = GetDescriptionFormat();
            Dictionary<object, string> dict = new Dictionary<object, string>();

            var zeroText = _getZeroText?.Invoke();

            for (var i = _minValue; i <= _maxValue; i += _stepValue)
            {
                // For example, i = 5 and a unit whose integer value is 1000 gives a 5-second
                // TimeSpan.
                TimeSpan timeSpan = TimeSpan.FromMilliseconds(i * (int)_durationType);

                // Only the minimum item takes the zero text, when one is supplied; every other
                // item is its TimeSpan formatted with the shared format.
                var str = i == _minValue
                    ? zeroText ?? string.Format(descriptionFormat, timeSpan)
                    : string.Format(descriptionFormat, timeSpan);
                
                dict.Add(i, str);
            }

            return dict.ToArray();
        }

        /// <summary>
        /// Builds a composite format with localized hour, minute and second abbreviations, escaped
        /// as {{0:hh}} so that string.Format later applies the TimeSpan custom specifiers to each
        /// item.
        /// </summary>
        private string GetDescriptionFormat()
        {
            var hours = LocalizationHelper.GetByKey("Title.Common.HoursAbreviated");
            var minutes = LocalizationHelper.GetByKey("Title.Common.MinutesAbreviated");
           var seconds = LocalizationHelper.GetByKey("Title.Common.SecondsAbreviated");

            var format = "";

            // An explicit format type picks the parts by flag, in the order hours, minutes,
            // seconds; only the hours part ends with a space.
            if (_formatType.HasValue)
            {
                format = "";

                if ((_formatType.Value).HasFlag(DurationParameterFormatType.Hrs))
                {
                    format += $"{{0:hh}} {hours} ";
                }

                if ((_formatType.Value).HasFlag(DurationParameterFormatType.Min))
                {
                    format += $"{{0:mm}} {minutes}";
                }

                if ((_formatType.Value).HasFlag(DurationParameterFormatType.Sec))
                {
                    format += $"{{0:ss}} {seconds}";
                }
            }
            else
            {
                // Without a format type, the largest value decides which parts are shown;
                // TimeSpan.Hours and Minutes are components, so 90 minutes gives Hours 1 and both
                // hours and minutes are shown.
                TimeSpan timeSpan = TimeSpan.FromMilliseconds(_maxValue * (int)_durationType);

                if (timeSpan.Hours > 0)
                {
                    format = $"{{0:hh}} {hours}{{0:mm}} {minutes}";
                }
                else if (timeSpan.Minutes > 0)
                {
                    format = $"{{0:mm}} {minutes}";
                }

                // Seconds are appended only for the Second and Millisecond units; Millisecond adds
                // hundredths through ss\.ff, e.g. 1.5 s becomes "01.50".
                if (_durationType == DurationParameterType.Second)
                {
                    format += $" {{0:ss}} {seconds}";
                }
                else if (_durationType == DurationParameterType.Millisecond)
                {
                    format += $" {{0:ss\\.ff}} {seconds}";
                }
            }

            return format;
        }
    }
    
    public static class EnumExtension
    {
        /// <summary>
        /// Возвращает словарь значений ИД;Значение
        /// </summary>
        public static Dictionary<object, string> GetValuesWithName(this Type enumType, string deviceTypeName)
        {
            Dictionary<object, string> result = new Dictionary<object, string>();

            Array values = Enum.GetValues(enumType);
            string[] names = Enum.GetNames(enumType);

            for (int i = 0; i < values.Length; i++)
            {
                Enum value = (Enum)values.GetValue(i);

                if (value.IsRangeIgnored())
                    continue;

                // The title key joins the enum type name, the device type name and the member
                // name; members that have no localized text for that key are not added.
                var title = LocalizationHelper.GetByKey($"Enum.{value.GetType().Name}.{deviceTypeName}.{value}");

                if (!title.Empty())
                {
                    // Add throws ArgumentException when two enum names share one value and both
                    // have titles.
                    result.Add(value, title);
                }
            }
            return result;
        }

        /// <summary>
        /// Возвращает словарь значений ИД;Значение
        /// </summary>
        public static Dictionary<object, string> GetValuesWithName(this Type enumType)
        {
            Dictionary<object, string> result = new Dictionary<object, string>();

            Array values = Enum.GetValues(enumType);
            string[] names = Enum.GetNames(enumType);
            
            for (int i = 0; i < values.Length; i++)
            {
                Enum value = (Enum)values.GetValue(i);

                if (value.IsRangeIgnored())
                    continue;

                // Falls back to the member name when no localized description exists, so every
                // member that is not ignored gets an item.
                var title = LocalizationHelper.GetEnumDescription(value);

                if (title.Empty())
                {
                    title = names[i];
                }

                // TryAdd keeps the first name for enum members that share one value, instead of
                // throwing.
                result.TryAdd(value, title);
            }
            return result;
        }

        /// <summary>
        /// True when the member carries RangeValueIgnoreAttribute, which keeps it out of every
        /// combo box list built here.
        /// </summary>
        public static bool IsRangeIgnored(this Enum enumVal)
        {
            var attributes = enumVal.GetAttributeOfType<RangeValueIgnoreAttribute>();
            return attributes != null;
        }
    }
}
