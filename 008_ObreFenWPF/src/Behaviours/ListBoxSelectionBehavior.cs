/*
 * Keeps a ListBox's selected items and a bound list of T in step, both ways: selecting in the
 * box rewrites the list with the selected items of type T, and changing the bound collection
 * selects its items in the box.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace ObreFen.WPF.Behaviours
{
    public class ListBoxSelectionBehavior<T> : Behavior<ListBox>
    {
        /// <summary>
        /// Null by default, and while it is null neither direction syncs. It binds two-way without
        /// a mode being named.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(nameof(SelectedItems),
            typeof(IList), typeof(ListBoxSelectionBehavior<T>), new FrameworkPropertyMetadata(null, OnSelectedItemsChanged) { BindsTwoWayByDefault = true });

        /// <summary>
        /// Set during Update so the side being written does not echo back. Filling the ListBox
        /// raises SelectionChanged, which would otherwise clear and refill the bound list while it
        /// is being read.
        /// </summary>
        private bool _updating;

        public IList SelectedItems
        {
            get => (IList)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectionChanged += OnListBoxSelectionChanged;
            // Applies a list that was already bound before the behavior attached.
            SelectInListBox();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.SelectionChanged -= OnListBoxSelectionChanged;
            base.OnDetaching();
        }

        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (ListBoxSelectionBehavior<T>)d;
            // The collection-change subscription moves from the old list to the new one, so only
            // the current list drives the box. A list without INotifyCollectionChanged syncs only
            // when the property itself is set.
            if (e.OldValue is INotifyCollectionChanged oldList) oldList.CollectionChanged -= behavior.OnSourceChanged;
            if (e.NewValue is INotifyCollectionChanged newList) newList.CollectionChanged += behavior.OnSourceChanged;
            behavior.SelectInListBox();
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e) => SelectInListBox();

        private void SelectInListBox()
        {
            // Single selection mode is skipped because WPF does not allow ListBox.SelectedItems to
            // be edited in that mode.
            if (_updating || AssociatedObject == null || SelectedItems == null || AssociatedObject.SelectionMode == SelectionMode.Single)
                return;
            Update(() =>
            {
                AssociatedObject.SelectedItems.Clear();
                // Clearing and then re-adding makes the box's selection match the list exactly, in
                // the list's order.
                foreach (var item in SelectedItems) AssociatedObject.SelectedItems.Add(item);
            });
        }

        private void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_updating || SelectedItems == null)
                return;
            Update(() =>
            {
                SelectedItems.Clear();
                // Selected items of other types are dropped. If the box selects a string and a T,
                // the list receives only the T.
                foreach (var item in AssociatedObject.SelectedItems.OfType<T>()) SelectedItems.Add(item);
            });
        }

        private void Update(System.Action action)
        {
            _updating = true;
            // The finally block resets the flag even when the action throws, so syncing is not
            // blocked from then on.
            try { action(); }
            finally { _updating = false; }
        }
    }
}
