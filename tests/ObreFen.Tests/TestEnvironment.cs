using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace ObreFen.Tests
{
    /// <summary>
    /// Runs when the test assembly loads, before any test: points the local application data
    /// folder (PathManager's root) at a fresh temporary folder.
    /// </summary>
    internal static class TestEnvironment
    {
        public static string DataHome { get; private set; }

        [ModuleInitializer]
        internal static void Initialize()
        {
            DataHome = Directory.CreateTempSubdirectory("obrefen-tests").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
        }
    }
}
