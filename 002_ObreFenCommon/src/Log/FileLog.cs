/*
 * Logs that write timestamped lines to a file under PathManager's logs folder. LogManager hands
 * out the server's log and one log per device, and closes them all on exit. A logged exception is
 * also announced through ExceptionReceived, so the UI can list it until ClearExceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Text;
using ObreFen.Common.Log;

namespace ObreFen.Common
{
    public interface ILog
    {
        void Debug(string message);
        void Info(string message);
        void Exception(Exception exception);
    }

    /// <summary>
    /// Each instance holds one writer. Lines are serialized through _lock, and the file is opened
    /// for appending with read/write sharing, so it can be read while it is still open.
    /// </summary>
    public class FileLog : ILog, IDisposable
    {
        private readonly object _lock = new object();
        private readonly StreamWriter _writer;

        public FileLog(string filePath)
        {
            FilePath = filePath;
            // FileStream does not create missing folders, so the folder is created before the file
            // is opened.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            // AutoFlush pushes every line to the file as it is written, so lines already logged
            // survive a crash.
            _writer = new StreamWriter(new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), Encoding.UTF8) { AutoFlush = true };
        }

        public event Action<Exception> ExceptionReceived;
        public event Action ExceptionsReset;

        public string FilePath { get; }

        public void Debug(string message) => Write(LogMessageType.Debug, message);

        public void Info(string message) => Write(LogMessageType.Info, message);

        public void Exception(Exception exception)
        {
            // A null exception writes a line with an empty message, and the event is still raised
            // with null.
            Write(LogMessageType.Error, exception?.ToString());
            // Subscribers are told only after the line is in the file.
            ExceptionReceived?.Invoke(exception);
        }

        public void ClearExceptions() => ExceptionsReset?.Invoke();

        public void Flush()
        {
            lock (_lock)
            {
                _writer.Flush();
            }
        }

        private void Write(LogMessageType type, string message)
        {
            var row = new LogRow(message);
            lock (_lock)
            {
                // A line reads as the timestamp text, the upper-cased level (Error gives "ERROR")
                // and the message.
                _writer.WriteLine($"{row.DateText} {type.ToString().ToUpperInvariant()} {row.Message}");
            }
        }

        /// <summary>
        /// After this, any further Debug, Info or Exception call on this instance writes to a
        /// disposed StreamWriter and throws.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                _writer.Dispose();
            }
        }
    }

    public class ServerLog : FileLog
    {
        public ServerLog(string filePath) : base(filePath)
        {
        }
    }

    public class DeviceLog : FileLog
    {
        public DeviceLog(string filePath) : base(filePath)
        {
        }
    }

    /// <summary>
    /// One lock guards both the lazily created server log and the cache of device logs keyed by
    /// name.
    /// </summary>
    public static class LogManager
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<string, DeviceLog> _deviceLogs = new Dictionary<string, DeviceLog>();
        private static ServerLog _serverLog;

        public static ServerLog ServerLog
        {
            get
            {
                lock (_lock)
                {
                    // The date in the file name is taken on first access, so a run that crosses
                    // midnight keeps writing to the first day's file until DisposeLogs resets it.
                    return _serverLog ??= new ServerLog(Path.Combine(PathManager.ObrefenLogsDirectory, $"server_{DateTime.Now:yyyy-MM-dd}.log"));
                }
            }
        }

        /// <summary>
        /// PhysicalAddress prints hex without separators and uniqueId is printed in hex, so the id
        /// 255 gives a name like "0A1B2C3D4E5F_FF".
        /// </summary>
        public static DeviceLog GetDeviceLog(PhysicalAddress macAddress, ulong uniqueId) => GetDeviceLog($"{macAddress}_{uniqueId:X}");

        public static DeviceLog GetDeviceLog(ulong uniqueId) => GetDeviceLog($"{uniqueId:X}");

        private static DeviceLog GetDeviceLog(string name)
        {
            lock (_lock)
            {
                // The same name always returns the cached instance, so two writers never open the
                // same device file.
                if (!_deviceLogs.TryGetValue(name, out var log))
                {
                    log = new DeviceLog(Path.Combine(PathManager.ObrefenLogsDirectory, "Devices", $"device_{name}.log"));
                    _deviceLogs.Add(name, log);
                }
                return log;
            }
        }

        public static void DisposeLogs()
        {
            lock (_lock)
            {
                foreach (var log in _deviceLogs.Values)
                {
                    log.Dispose();
                }
                _deviceLogs.Clear();
                // After this, the next access to ServerLog or GetDeviceLog opens new files, while
                // logs that callers still hold are disposed.
                _serverLog?.Dispose();
                _serverLog = null;
            }
        }
    }
}
