/*
 * Wraps a value with a selectable flag for list views. Property changes are raised through
 * SetField, and every IsSelected assignment also raises IsSelectedChanged.
 */
using System;

namespace ObreFen.WPF.Common
{
    public class RangeSelectItemModel<T> : BaseViewModel
        where T : new()
    {
        private T _value;
        private bool _isSelected;

        public RangeSelectItemModel(T item, bool selected = false)
        {
            Value = item;
            IsSelected = selected;
        }

        public T Value
        {
            get { return _value; }
            private set { this.SetField(ref _value, value); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                this.SetField(ref _isSelected, value);
                // Raised on every assignment, even when the value is unchanged, and after
                // SetField, so handlers read the new state.
                this.IsSelectedChanged?.Invoke();
            }
        }

        public event Action IsSelectedChanged;
    }
}
