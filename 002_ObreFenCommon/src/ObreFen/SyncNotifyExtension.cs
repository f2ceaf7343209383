/*
 * Runs an action on the application's dispatcher, and raises property-change notifications on a
 * chosen dispatcher thread, either blocking until done or queuing them. InvokeInUIThread targets
 * the dispatcher of Application.Current. The four SyncNotify overloads share one pattern and
 * differ only in the shape of the raiser delegate they call. Each runs the raiser inline when
 * already on the dispatcher's thread; otherwise it marshals the call with Invoke when wait is
 * true, or with BeginInvoke when it is false.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace ObreFen
{
    public static class SyncNotifyExtension
    {
        public static void InvokeInUIThread(this Action action, DispatcherPriority dispatcherPriority = DispatcherPriority.Normal, bool wait = false)
        {
            // With no running WPF application, or no dispatcher on it, the action is dropped
            // silently rather than run on the calling thread.
            if (Application.Current == null)
            {
                return;
            }
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher == null)
            {
                return;
            }

            if (wait)
            {
                // Invoke blocks the caller until the action has run at the given priority;
                // BeginInvoke only queues it and returns at once, so the caller cannot observe
                // completion.
                dispatcher.Invoke(action,dispatcherPriority);
            }
            else
            {
                dispatcher.BeginInvoke(action, dispatcherPriority);
            }
        }
        public static void SyncNotify(this INotifyPropertyChanged host, string propertyName, Action<PropertyChangedEventArgs> eventRaiser, bool wait = false, Dispatcher dispatcher = null)
        {
            // Dispatcher.CurrentDispatcher belongs to the calling thread, so when no dispatcher is
            // passed the thread check below always matches and the raiser runs inline.
            if (dispatcher == null)
                dispatcher = Dispatcher.CurrentDispatcher;

            // On the dispatcher's own thread the raiser is called directly, with no queuing and
            // regardless of wait.
            if (dispatcher.Thread == Thread.CurrentThread)
            {
                eventRaiser.Invoke(new PropertyChangedEventArgs(propertyName));
            }
            else
            {
                if (wait)
                {
                    // The argument array must match the raiser's single PropertyChangedEventArgs
                    // parameter, and each branch builds its own args object.
                    dispatcher.Invoke(eventRaiser, new object[] { new PropertyChangedEventArgs(propertyName) });
                }
                else
                {
                    dispatcher.BeginInvoke(eventRaiser, new object[] { new PropertyChangedEventArgs(propertyName) } );
                }
            }
        }

        public static void SyncNotify(this INotifyPropertyChanged host, string propertyName, Action<string> eventRaiser, bool wait = false, Dispatcher dispatcher = null)
        {
            if (dispatcher == null)
                dispatcher = Dispatcher.CurrentDispatcher;

            if (dispatcher.Thread == Thread.CurrentThread)
            {
                eventRaiser.Invoke(propertyName);
            }
            else
            {
                if (wait)
                {
                    dispatcher.Invoke(eventRaiser, new object[] { propertyName });
                }
                else
                {
                    dispatcher.BeginInvoke(eventRaiser, new object[] { propertyName });
                }
            }
        }

        public static void SyncNotify(this INotifyPropertyChanged host, string propertyName, Action<object, PropertyChangedEventArgs> eventRaiser, bool wait = false, Dispatcher dispatcher = null)
        {
            if (dispatcher == null)
                dispatcher = Dispatcher.CurrentDispatcher;

            if (dispatcher.Thread == Thread.CurrentThread)
            {
                // Here host becomes the sender argument, matching the usual PropertyChanged
                // handler shape.
                eventRaiser.Invoke(host, new PropertyChangedEventArgs(propertyName));
            }
            else
            {
                if (wait)
                {
                    dispatcher.Invoke(eventRaiser, new object[] { host, new PropertyChangedEventArgs(propertyName) });
                }
                else
                {
                    dispatcher.BeginInvoke(eventRaiser, new object[] { host, new PropertyChangedEventArgs(propertyName) });
                }
            }
        }

        public static void SyncNotify(this INotifyPropertyChanged host, string propertyName, Action<object, string> eventRaiser, bool wait = false, Dispatcher dispatcher = null)
        {
            if (dispatcher == null)
                dispatcher = Dispatcher.CurrentDispatcher;

            if (dispatcher.Thread == Thread.CurrentThread)
            {
                // This overload passes the raw property name with host as sender, so no event-args
                // object is created.
                eventRaiser.Invoke(host, propertyName);
            }
            else
            {
                if (wait)
                {
                    dispatcher.Invoke(eventRaiser, new object[] { host, propertyName });
                }
                else
                {
                    dispatcher.BeginInvoke(eventRaiser, new object[] { host, propertyName });
                }
            }
        }

    }
}
