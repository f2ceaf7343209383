/*
 * Stands in for System.Windows.Interactivity (Blend SDK): Behavior<T> and Interaction.Behaviors,
 * the attached collection a XAML element lists its behaviours in. Adding a behaviour to an
 * element's collection attaches it (OnAttached); removing it detaches it (OnDetaching).
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    public abstract class Behavior : Animatable
    {
        internal DependencyObject AssociatedElement { get; private set; }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());

        /// <summary>
        /// The Blend SDK Behavior throws InvalidOperationException when attached to an element of
        /// the wrong type or while already attached elsewhere. This stub checks neither, so a wrong
        /// type shows up only as an InvalidCastException once AssociatedObject is read.
        /// </summary>
        internal void Attach(DependencyObject element)
        {
            AssociatedElement = element;
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
            AssociatedElement = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject => (T)AssociatedElement;
    }

    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private readonly DependencyObject _owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            _owner = owner;
            ((INotifyCollectionChanged)this).CollectionChanged += OnChanged;
        }

        private void OnChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (Behavior b in e.OldItems) b.Detach();
            if (e.NewItems != null)
                foreach (Behavior b in e.NewItems) b.Attach(_owner);
        }

        protected override Freezable CreateInstanceCore() => new BehaviorCollection(_owner);
    }

    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
