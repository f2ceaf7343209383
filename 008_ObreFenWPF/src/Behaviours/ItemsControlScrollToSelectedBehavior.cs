/*
 * Scrolls an items control vertically whenever the bound SelectedItem changes. It looks the item
 * up in Items and, when the control's first visual child is a ScrollViewer, uses that item's index
 * as the vertical offset. The static change callback forwards to a virtual instance method, so a
 * subclass can change how it reacts.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interactivity;

namespace ObreFen.WPF.Behaviours
{
    public class ItemsControlScrollToSelectedBehavior : Behavior<ItemsControl>
    {
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(
                "SelectedItem",
                typeof(object),
                typeof(ItemsControlScrollToSelectedBehavior),
                new FrameworkPropertyMetadata(null, OnSelectedItemsChanged));

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }


        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (ItemsControlScrollToSelectedBehavior)d;
            var oldSelectedItems = e.OldValue;
            var newSelectedItems = behavior.SelectedItem;

            behavior.OnSelectedItemsChanged(oldSelectedItems, newSelectedItems);

        }

        protected virtual void OnSelectedItemsChanged(object oldSelectedItems, object newSelectedItems)
        {
            try
            {
                // Expects the scroll viewer to be the direct first visual child. Any exception
                // during the lookup or the scroll is swallowed, so a selection change never throws
                // from here.
                var scrollViewer = VisualTreeHelper.GetChild(AssociatedObject, 0) as ScrollViewer;
                int newItemIndex = AssociatedObject.Items.IndexOf(newSelectedItems);

                if (newItemIndex != -1)
                {
                    scrollViewer?.ScrollToVerticalOffset(newItemIndex);
                }
            }
            catch { }
        }
    }
}
