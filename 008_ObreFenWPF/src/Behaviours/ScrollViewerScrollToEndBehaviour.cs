/*
 * Keeps a ScrollViewer scrolled to the bottom whenever a bound collection changes. OnAttached
 * stores the associated control when it is a ScrollViewer. The ItemsSource change callback moves
 * the CollectionChanged subscription from the old collection to the new one and scrolls once.
 * After that, every add, remove or reset scrolls to the end again, and OnDetaching drops the
 * subscription.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace ObreFen.WPF.Behaviours
{
    public class ScrollViewerScrollToEndBehaviour : Behavior<Control>
    {
        /// <summary>
        /// The property is one-way by default, and its callback does the subscribing, so assigning
        /// ItemsSource from code or through a binding both hook the collection.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(
                nameof(ItemsSource), typeof(INotifyCollectionChanged), typeof(ScrollViewerScrollToEndBehaviour),
                new FrameworkPropertyMetadata
                {
                    BindsTwoWayByDefault = false,
                    PropertyChangedCallback = OnItemsSourcePropertyChanged
                });

        private ScrollViewer _scroll;

        public INotifyCollectionChanged ItemsSource { get => (INotifyCollectionChanged)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }


        private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = (ScrollViewerScrollToEndBehaviour) d;
            sender.BindToCollection(e.NewValue as INotifyCollectionChanged);
            sender.UnindCollection(e.OldValue as INotifyCollectionChanged);
        }

        public void BindToCollection(INotifyCollectionChanged collection)
        {
            if (collection == null) return;
            collection.CollectionChanged += ItemsSource_CollectionChanged;
            // Scrolls at once so the end of an already filled collection shows as soon as it is
            // bound. This needs _scroll, so the behaviour must be attached before ItemsSource
            // receives a value.
            _scroll.ScrollToEnd();
        }

        public void UnindCollection(INotifyCollectionChanged collection)
        {
            if (collection == null) return;
            collection.CollectionChanged -= ItemsSource_CollectionChanged;
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _scroll.ScrollToEnd();
        }


        // Behavior

        protected override void OnAttached()
        {
            base.OnAttached();
            // A control that is not a ScrollViewer leaves _scroll unset.
            var scroll = AssociatedObject as ScrollViewer;
            if (scroll != null)
            {
                _scroll = scroll;
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Unsubscribes the current collection so that it no longer refers to this behaviour
            // after detaching.
            if (ItemsSource != null)
                ItemsSource.CollectionChanged -= ItemsSource_CollectionChanged;
        }
    }
}
