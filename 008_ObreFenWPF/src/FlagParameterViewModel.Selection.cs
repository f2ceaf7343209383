/*
 * A flag picked or cleared in the list is a change of the parameter's value.
 */
namespace ObreFen.WPF
{
    public partial class FlagParameterViewModel<V>
    {
        private void RangeItem_SelectedChanged(bool isSelected, V value)
        {
            OnPropertyChanged(nameof(DisplayValue));
            NotifyValueChanged();
        }
    }
}
