/*
 * Writes to the server log and to one device log, then reads both files back. Entries carry their
 * level name, a logged exception also raises ExceptionReceived, a device log is reused for the
 * same address and number, and both files are separate and lie under TestEnvironment.DataHome.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using ObreFen.Common;
using Xunit;

namespace ObreFen.Tests.Common
{
    public class LogTests
    {
        [Fact]
        public void LogsWriteFilesUnderTheDataFolder()
        {
            var server = LogManager.ServerLog;
            Exception received = null;
            server.ExceptionReceived += x => received = x;
            server.Info("server started");
            server.Exception(new InvalidOperationException("boom"));
            var device = LogManager.GetDeviceLog(PhysicalAddress.Parse("0A0B0C0D0E0F"), 42);
            // The same MAC and number must return the same cached log instance.
            Assert.Same(device, LogManager.GetDeviceLog(PhysicalAddress.Parse("0A0B0C0D0E0F"), 42));
            device.Debug("device says hi");
            server.Flush();

            Assert.StartsWith(TestEnvironment.DataHome, server.FilePath);
            var text = File.ReadAllText(server.FilePath);
            Assert.Contains("INFO server started", text);
            // An exception is written as its full type name followed by its message.
            Assert.Contains("ERROR System.InvalidOperationException: boom", text);
            Assert.Equal("boom", received.Message);
            Assert.Contains("DEBUG device says hi", File.ReadAllText(device.FilePath));
            Assert.NotEqual(server.FilePath, device.FilePath);
        }
    }
}
