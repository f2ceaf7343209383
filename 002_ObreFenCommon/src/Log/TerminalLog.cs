/*
 * The terminal log: messages from the server and the devices, kept in memory for the terminal
 * log window. Every instance shows the same messages; a filter narrows the shown list to one
 * device id. The shown list is changed on the UI thread when a WPF application runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Media;

namespace ObreFen.Common.Log
{
    /// <summary>
    /// FileLog also uses these values as the level word of each line.
    /// </summary>
    public enum LogMessageType
    {
        None,
        Debug,
        Info,
        Error
    }

    public class TerminalLogMessage
    {
        public TerminalLogMessage(uint deviceId, LogMessageType type, string source, string message, Color color)
        {
            Time = DateTime.Now;
            DeviceId = deviceId;
            Type = type;
            Source = source;
            Message = message;
            Color = color;
        }

        public DateTime Time { get; }
        public uint DeviceId { get; }
        public LogMessageType Type { get; }
        public string Source { get; }
        public string Message { get; }
        public Color Color { get; }
        /// <summary>
        /// This gives text such as "14:03:07.125 Server: connected".
        /// </summary>
        public string MessageText => $"{Time:HH:mm:ss.fff} {Source}: {Message}";
    }

    /// <summary>
    /// All state is static, so every instance, not only Instance, shares one history, one shown
    /// list and one filter.
    /// </summary>
    public class TerminalLog
    {
        /// <summary>
        /// _messages is the full history, locked on itself. _shownMessages is the list the window
        /// binds to, and it changes only inside OnUiThread.
        /// </summary>
        private static readonly List<TerminalLogMessage> _messages = new List<TerminalLogMessage>();
        private static readonly ObservableCollection<TerminalLogMessage> _shownMessages = new ObservableCollection<TerminalLogMessage>();
        private static uint? _filter;

        public static TerminalLog Instance { get; } = new TerminalLog();

        public ObservableCollection<TerminalLogMessage> TerminalLogMessages => _shownMessages;

        public void PushTerminalMessage(PhysicalAddress macAddress, LogMessageType type, string source, string message, Color color)
        {
            // A MAC becomes an id through the comparer's hash, so a filter for such messages must
            // use that same hash value.
            PushTerminalMessage((uint)ServerPhysicalAddressComparer.Default.GetHashCode(macAddress), type, source, message, color);
        }

        public void PushTerminalMessage(uint deviceId, LogMessageType type, string source, string message, Color color)
        {
            var item = new TerminalLogMessage(deviceId, type, source, message, color);
            lock (_messages)
            {
                // The message joins the history before it is shown, so a Refill queued at the same
                // time still includes it.
                _messages.Add(item);
            }
            OnUiThread(() =>
            {
                // The filter is read when the action runs, not when the message was pushed.
                if (_filter == null || _filter == item.DeviceId)
                {
                    _shownMessages.Add(item);
                }
            });
        }

        public void ApplyFilter(uint? deviceId)
        {
            _filter = deviceId;
            // The shown list is rebuilt from the whole history, so messages hidden earlier
            // reappear when they match the new filter.
            Refill();
        }

        public void ClearFilter() => ApplyFilter(null);

        public void ClearLog()
        {
            lock (_messages)
            {
                // The filter is kept; Refill then empties the shown list.
                _messages.Clear();
            }
            Refill();
        }

        private static void Refill()
        {
            OnUiThread(() =>
            {
                List<TerminalLogMessage> shown;
                lock (_messages)
                {
                    // The history is copied under its lock and the bound list is updated outside
                    // it, so pushes from other threads are never blocked by the UI update.
                    shown = _messages.Where(x => _filter == null || _filter == x.DeviceId).ToList();
                }
                _shownMessages.Clear();
                shown.ForEach(_shownMessages.Add);
            });
        }

        private static void OnUiThread(Action action)
        {
            // Without a running WPF application, such as in tests or a console, the action runs on
            // the calling thread, serialized by a lock on the shown list.
            if (Application.Current?.Dispatcher == null)
            {
                lock (_shownMessages)
                {
                    action();
                }
                return;
            }
            // With a WPF application running, the action is handed to InvokeInUIThread to run on
            // the UI thread.
            action.InvokeInUIThread();
        }
    }
}
