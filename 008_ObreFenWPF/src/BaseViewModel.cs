/*
 * Base classes for view models: setters that store a value and raise PropertyChanged only when it
 * differs, returning whether it changed, plus a localized variant that refreshes every binding
 * when the language changes. All notifications pass through the SyncNotify extension, with
 * RaisePropertyChanged as the callback that actually fires the event.
 */
using ObreFen.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ObreFen.WPF
{
    public abstract class BaseViewModel : INotifyPropertyChanged, IDisposable
    {
        public BaseViewModel()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.SyncNotify(propertyName, RaisePropertyChanged);
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        protected bool SetField<T, TProperty>(ref T field, T value, Expression<Func<TProperty>> property)
        {
            return SetField(ref field, value, ((MemberExpression)property.Body).Member.Name);
        }

        protected void RaisePropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Default equality means a reference type without an Equals override counts as changed
            // whenever a different instance is passed, even with equal contents.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected bool SetValue<T, V>(ParameterViewModel<T, V> property, V value, [CallerMemberName] string propertyName = null) where V : IComparable
        {
            // The wrapper's Value is written, and the notification names the calling property
            // rather than the wrapper.
            if (EqualityComparer<V>.Default.Equals(property.Value, value))
                return false;

            property.Value = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected bool SetValue<V>(IParameterViewModelBase<V> property, V value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<V>.Default.Equals(property.Value, value))
                return false;

            property.Value = value;
            OnPropertyChanged(propertyName);
            return true;
        }


        protected bool SetField<T>(ref T field, T value, params string[] propertiesNames)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            // Raises one notification per listed name, e.g. SetField(ref _total, 5, "Total",
            // "Summary") notifies both; with no names the field changes silently.
            if (propertiesNames?.Length > 0)
            {
                foreach (var name in propertiesNames)
                {
                    OnPropertyChanged(name);
                }
            }
            return true;
        }

        public virtual void Dispose()
        {
        }
    }

    public abstract class LocalizedBaseViewModel : BaseViewModel
    {
        public LocalizedBaseViewModel() : base()
        {
            LocalizationChangedWeakEventManager.AddHandler(LanguageManager.Instance, OnLocalizationChanged);
        }

        public void OnLocalizationChanged(object source, LocalizationEventArgs eventArgs)
        {
            // Runs on a thread-pool thread, so overrides of HandleLocalizationChanged must not
            // touch UI elements; the null name then tells bindings that every property changed.
            Task.Run(() =>
            {
                HandleLocalizationChanged();
                OnPropertyChanged(null);
            });
        }

        protected virtual void HandleLocalizationChanged()
        {
        }

        public override void Dispose()
        {
        }
    }
}
