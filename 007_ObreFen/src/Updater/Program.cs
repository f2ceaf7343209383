using ObreFen.Common;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;

namespace ObreFen.Updater
{
    // ObreFen.Updater.exe "<app path>" "<release zip>": waits for the app to exit, unpacks the zip over the app's folder, starts the app.
    static class Program
    {
        static void Main(string[] args)
        {
            string appPath = Path.GetFullPath(args[0]);
            string appDirectory = Path.GetDirectoryName(appPath);
            string releasePath = Path.Combine(PathManager.GetObrefenUpdateDirectory(false), args[1]);
            while (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(appPath)).Length > 0)
                Thread.Sleep(500);
            using (ZipArchive archive = ZipFile.OpenRead(releasePath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string target = Path.Combine(appDirectory, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    if (entry.Name.Length > 0)
                        entry.ExtractToFile(target, true);
                }
            }
            // The app hands over its entry assembly (ObreFen.WPF.dll); its launcher is the .exe beside it.
            Process.Start(Path.ChangeExtension(appPath, ".exe"));
        }
    }
}
