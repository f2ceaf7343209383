/*
 * Stand-in for the few WPF names the back end uses in its net10.0 flavour (PresentationCore /
 * WindowsBase): System.Windows.Application, System.Windows.Threading.Dispatcher and
 * DispatcherPriority as SyncNotifyExtension uses them, System.Windows.Media.Color/Colors as
 * MobileDevice and TerminalLog use them. There is no message loop: Invoke runs the call at once
 * on the calling thread, BeginInvoke queues it to the thread pool.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace System.Windows.Threading
{
    public enum DispatcherPriority
    {
        Inactive = 0, SystemIdle, ApplicationIdle, ContextIdle, Background, Input, Loaded, Render, DataBind, Normal, Send
    }

    public class Dispatcher
    {
        [ThreadStatic] private static Dispatcher _current;

        private Dispatcher()
        {
            Thread = Thread.CurrentThread;
        }

        public static Dispatcher CurrentDispatcher => _current ??= new Dispatcher();

        public Thread Thread { get; }

        public void Invoke(Action callback, DispatcherPriority priority) => callback();

        public object Invoke(Delegate method, params object[] args) => method.DynamicInvoke(args);

        public Task BeginInvoke(Delegate method, DispatcherPriority priority, params object[] args) => BeginInvoke(method, args);

        public Task BeginInvoke(Delegate method, params object[] args) => Task.Run(() => method.DynamicInvoke(args));
    }
}

namespace System.Windows
{
    public class Application
    {
        /// <summary>No application runs without WPF: Current stays null, so callers run their work on the calling thread.</summary>
        public static Application Current { get; }

        public System.Windows.Threading.Dispatcher Dispatcher { get; }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public static class Colors
    {
        public static Color Green => Color.FromArgb(0xFF, 0x00, 0x80, 0x00);
    }
}
