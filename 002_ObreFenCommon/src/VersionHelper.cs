/*
 * Reads version details from the file version resource of the entry assembly, the executable that
 * started the process rather than this library, and formats them as full, three-part or titled
 * strings.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace ObreFen.Common 
{
    public static class VersionHelper
    {
        public static string GetAssemblyVersionString()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion;
        }

        public static string GetAssemblyVersionShortString()
        {
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            return string.Format("{0}.{1}.{2}", fileVersionInfo.FileMajorPart, fileVersionInfo.FileMinorPart,
                fileVersionInfo.FileBuildPart);
        }

        public static Version GetAssemblyVersion()
        {
            if (Version.TryParse(FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion,
                out Version version))
            {
                return version;
            }

            // Null when the file version is absent or in a form Version.TryParse rejects.
            return null;
        }


        public static string GetAssemblyVersionTitle()
        {
            return "v. " + GetAssemblyVersionShortString();
        }

        public static string ToShortString(this Version version)
        {
            // A Version built from only two parts has Build -1, which gives "1.2.-1".
            return $"{version.Major}.{version.Minor}.{version.Build}";
        }

    }
}
