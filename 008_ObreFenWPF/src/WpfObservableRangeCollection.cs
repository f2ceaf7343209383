/*
 * An ObservableCollection that adds and removes ranges item by item, so handlers get each item
 * (WPF's views take no multi-item Add or Remove notice), and replaces a range with a single Reset.
 * Built with synchronize = true, every change made off the dispatcher's thread is carried out on
 * that thread (the given dispatcher, else the application's), so bound views may be fed from
 * worker threads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace ObreFen.WPF
{
    /// <summary>
    /// Lets callers that do not know T add, remove and test items as plain objects.
    /// </summary>
    public interface IRangeObservableCollection
    {
        bool Contains(object item);
        void AddRange(IEnumerable items);
        void RemoveRange(IEnumerable items);
    }

    public interface IRangeObservableCollection<T> : IList<T>, INotifyCollectionChanged
    {
        void AddRange(IEnumerable<T> items);
        void RemoveRange(IEnumerable<T> items);
        void ReplaceRange(IEnumerable<T> items);
    }

    public class WpfObservableRangeCollection<T> : ObservableCollection<T>, IRangeObservableCollection<T>, IRangeObservableCollection
    {
        /// <summary>
        /// When false, Run calls every change directly on the calling thread.
        /// </summary>
        private readonly bool _synchronize;
        private readonly Dispatcher _dispatcher;

        public WpfObservableRangeCollection() { }

        public WpfObservableRangeCollection(bool synchronize) : this(synchronize, null) { }

        public WpfObservableRangeCollection(bool synchronize, Dispatcher dispatcher)
        {
            _synchronize = synchronize;
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// These list constructors leave _synchronize false.
        /// </summary>
        public WpfObservableRangeCollection(IEnumerable<T> items) : base(items) { }

        /// <summary>
        /// No dispatcher is stored, so Run falls back to the application's.
        /// </summary>
        public WpfObservableRangeCollection(IEnumerable<T> items, bool synchronize) : base(items)
        {
            _synchronize = synchronize;
        }

        private void Run(Action action)
        {
            // The dispatcher is looked up on each change. When there is no application, the change
            // runs on the calling thread.
            var dispatcher = _dispatcher ?? Application.Current?.Dispatcher;
            // Invoke is synchronous, so the change is done before the caller continues.
            if (_synchronize && dispatcher != null && !dispatcher.CheckAccess())
                dispatcher.Invoke(action);
            else
                action();
        }

        /// <summary>
        /// Edits Items directly, so the overrides below and their per-item notices are bypassed. It
        /// then raises Count, the indexer name "Item[]" that WPF listens for, and one Reset.
        /// </summary>
        private void ChangeRange(Action<IList<T>> change)
        {
            Run(() =>
            {
                // Throws if called from a CollectionChanged handler while more than one handler is
                // attached.
                CheckReentrancy();
                change(Items);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            });
        }

        public void AddRange(IEnumerable<T> items)
        {
            // Snapshots the items on the caller's thread. A lazy sequence is then not run on the
            // dispatcher's thread, and passing this collection itself does not change it while it
            // is enumerated.
            var list = items.ToList();
            // Each Add goes through InsertItem, so handlers get one Add notice per item. Inside
            // Run the dispatcher check already passes, so no second Invoke happens.
            Run(() => list.ForEach(Add));
        }

        public void RemoveRange(IEnumerable<T> items)
        {
            var list = items.ToList();
            // Each Remove drops the first equal item; items not present are ignored.
            Run(() => list.ForEach(i => Remove(i)));
        }

        public void ReplaceRange(IEnumerable<T> items)
        {
            var list = items.ToList();
            // Clearing and refilling through Items gives a single Reset instead of one notice per
            // item.
            ChangeRange(target =>
            {
                target.Clear();
                list.ForEach(target.Add);
            });
        }

        /// <summary>
        /// An object of another type gives false. A null also gives false, because null is not
        /// matched by "is T".
        /// </summary>
        bool IRangeObservableCollection.Contains(object item) => item is T value && Contains(value);
        /// <summary>
        /// Cast fails on an item of the wrong type when AddRange's ToList runs, so no item of that
        /// call is added.
        /// </summary>
        void IRangeObservableCollection.AddRange(IEnumerable items) => AddRange(items.Cast<T>());
        void IRangeObservableCollection.RemoveRange(IEnumerable items) => RemoveRange(items.Cast<T>());

        /// <summary>
        /// Every single-item change is routed through Run, so it takes place on the dispatcher's
        /// thread when synchronizing.
        /// </summary>
        protected override void InsertItem(int index, T item) => Run(() => base.InsertItem(index, item));
        protected override void RemoveItem(int index) => Run(() => base.RemoveItem(index));
        protected override void SetItem(int index, T item) => Run(() => base.SetItem(index, item));
        protected override void MoveItem(int oldIndex, int newIndex) => Run(() => base.MoveItem(oldIndex, newIndex));
        protected override void ClearItems() => Run(() => base.ClearItems());
    }
}
