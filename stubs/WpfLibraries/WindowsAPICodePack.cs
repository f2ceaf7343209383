/*
 * Stands in for Microsoft.WindowsAPICodePack.Shell: a shell item opened by path whose
 * System.Media.Duration property gives an audio file's length in 100 ns units. The duration is
 * read from the file itself with NAudio.Core: WAV from its header, MP3 by summing its frames.
 * Other or unreadable files have no duration (null), as the shell gives for them.
 */
using System;
using System.IO;
using NAudio.Wave;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    public interface IShellProperty<T>
    {
        object ValueAsObject { get; }
    }
}

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObject : IDisposable
    {
        private ShellObject(string path)
        {
            Properties = new ShellProperties(path);
        }

        public ShellProperties Properties { get; }

        public static ShellObject FromParsingName(string parsingName) => new ShellObject(parsingName);

        public void Dispose() { }
    }

    public class ShellProperties
    {
        internal ShellProperties(string path) { System = new SystemProperties(path); }
        public SystemProperties System { get; }
    }

    public class SystemProperties
    {
        internal SystemProperties(string path) { Media = new PropertySystemMedia(path); }
        public PropertySystemMedia Media { get; }
    }

    public class PropertySystemMedia
    {
        internal PropertySystemMedia(string path) { Duration = new DurationProperty(ReadDuration(path)); }
        public IShellProperty<ulong?> Duration { get; }

        private static ulong? ReadDuration(string path)
        {
            try
            {
                switch (Path.GetExtension(path).ToLowerInvariant())
                {
                    case ".wav":
                        using (var reader = new WaveFileReader(path))
                            return (ulong)reader.TotalTime.Ticks;
                    case ".mp3":
                        using (var stream = File.OpenRead(path))
                        {
                            double seconds = 0;
                            Mp3Frame frame;
                            while ((frame = Mp3Frame.LoadFromStream(stream, false)) != null)
                                seconds += (double)frame.SampleCount / frame.SampleRate;
                            return (ulong)TimeSpan.FromSeconds(seconds).Ticks;
                        }
                }
            }
            catch (Exception) { }
            return null;
        }
    }

    internal class DurationProperty : IShellProperty<ulong?>
    {
        public DurationProperty(ulong? value) { ValueAsObject = value; }
        public object ValueAsObject { get; }
    }
}
