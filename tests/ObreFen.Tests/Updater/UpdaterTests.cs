/*
 * Runs the updater executable under mono against a fake installation: a folder with an old dll,
 * and an "exe" that is a shell script which writes a "started" marker. A release zip holds a new
 * dll and a sound file, and a sleeping process carries the app's name. The test waits for the
 * updater to exit with code 0. It then checks that the fake app had finished, that the zip was
 * unpacked over the folder, and that the "exe" was launched afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Xunit;

namespace ObreFen.Tests.Updater
{
    public class UpdaterTests
    {
        [Fact]
        public void WaitsForAppThenUnpacksReleaseOverItsFolderAndStartsIt()
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            string appDirectory = Directory.CreateDirectory(Path.Combine(root, "app")).FullName;
            string releasePath = Path.Combine(root, "release.zip");
            File.WriteAllText(Path.Combine(appDirectory, "ObreFen.WPF.dll"), "old");
            // Running this script creates "started" next to itself, which proves the updater
            // launched the app.
            File.WriteAllText(Path.Combine(appDirectory, "ObreFen.WPF.exe"), "#!/bin/sh\ntouch \"$(dirname \"$0\")/started\"\n");
            File.SetUnixFileMode(Path.Combine(appDirectory, "ObreFen.WPF.exe"), (UnixFileMode)0x1ED);
            using (ZipArchive zip = ZipFile.Open(releasePath, ZipArchiveMode.Create))
            {
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry("ObreFen.WPF.dll").Open()))
                    writer.Write("new");
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry("Sounds/start.wav").Open()))
                    writer.Write("wav");
            }
            // The running app: a process under the app's name that ends a second later.
            File.Copy("/bin/sleep", Path.Combine(appDirectory, "ObreFen.WPF"));
            File.SetUnixFileMode(Path.Combine(appDirectory, "ObreFen.WPF"), (UnixFileMode)0x1ED);
            using Process app = Process.Start(Path.Combine(appDirectory, "ObreFen.WPF"), "1");

            ProcessStartInfo start = new ProcessStartInfo("mono") { UseShellExecute = false };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ObreFen.Updater.exe"));
            start.ArgumentList.Add(Path.Combine(appDirectory, "ObreFen.WPF.dll"));
            start.ArgumentList.Add(releasePath);
            // Points the updater's data folder into the temporary tree so the run writes nothing
            // outside it.
            start.Environment["XDG_DATA_HOME"] = Path.Combine(root, "data");
            using (Process updater = Process.Start(start))
            {
                // The updater must exit within 30 s with exit code 0.
                Assert.True(updater.WaitForExit(30000));
                Assert.Equal(0, updater.ExitCode);
            }

            Assert.True(app.HasExited);
            // The zip entry replaces the old dll, and the nested entry creates the Sounds
            // subfolder.
            Assert.Equal("new", File.ReadAllText(Path.Combine(appDirectory, "ObreFen.WPF.dll")));
            Assert.Equal("wav", File.ReadAllText(Path.Combine(appDirectory, "Sounds", "start.wav")));
            // The script may run after the updater exits, so the test polls for the marker for up
            // to 50 × 100 ms = 5 s.
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(appDirectory, "started")); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(Path.Combine(appDirectory, "started")));
        }
    }
}
