/*
 * Stands in for DotNetKit.Wpf.AutoCompleteComboBox: AutoCompleteComboBoxSetting, which decides
 * which items match the typed text and how many are suggested, and the editable ComboBox that
 * filters its items with it as the user types.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DotNetKit.Windows.Controls
{
    public class AutoCompleteComboBoxSetting
    {
        public static AutoCompleteComboBoxSetting Default { get; } = new AutoCompleteComboBoxSetting();

        public virtual int MaxSuggestionCount => 100;

        public virtual Predicate<object> GetFilter(string query, Func<object, string> stringFromItem)
        {
            return item => (stringFromItem(item) ?? string.Empty).IndexOf(query, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }
    }

    public class AutoCompleteComboBox : ComboBox
    {
        public static readonly DependencyProperty SettingProperty = DependencyProperty.Register(nameof(Setting),
            typeof(AutoCompleteComboBoxSetting), typeof(AutoCompleteComboBox));

        public AutoCompleteComboBox()
        {
            IsEditable = true;
            IsTextSearchEnabled = false;
            AddHandler(System.Windows.Controls.Primitives.TextBoxBase.TextChangedEvent, new TextChangedEventHandler(OnTextChanged));
        }

        public AutoCompleteComboBoxSetting Setting
        {
            get => (AutoCompleteComboBoxSetting)GetValue(SettingProperty);
            set => SetValue(SettingProperty, value);
        }

        private string TextFromItem(object item)
        {
            var path = TextSearch.GetTextPath(this);
            if (string.IsNullOrEmpty(path)) path = DisplayMemberPath;
            if (string.IsNullOrEmpty(path) || item == null) return item?.ToString();
            return item.GetType().GetProperty(path)?.GetValue(item)?.ToString();
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var text = Text;
            if (SelectedItem != null && TextFromItem(SelectedItem) == text) return;
            var setting = Setting ?? AutoCompleteComboBoxSetting.Default;
            if (string.IsNullOrEmpty(text))
            {
                Items.Filter = null;
                return;
            }
            var filter = setting.GetFilter(text, TextFromItem);
            var count = 0;
            Items.Filter = item => filter(item) && count++ < setting.MaxSuggestionCount;
            IsDropDownOpen = !Items.IsEmpty;
        }
    }
}
