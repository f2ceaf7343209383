/*
 * The program's folders (under the user's local application data folder, see
 * PathManagerVariables) and the names of the files it writes. Each folder getter creates the
 * folder when it is missing.
 */
using System;
using System.IO;
using System.Linq;

namespace ObreFen.Common
{
    public static class PathManager
    {
        private const string LogsDirectoryName = "Logs";

        /// <summary>
        /// The e-mail templates the app ships in its Templates folder go to the data folder's
        /// Templates folder, where the results screens read them, unless already there. The blank
        /// sound pack the app ships in its Resources folder goes, where a pack is missing, to the
        /// device sound packs the weapon sound upload reads under the sounds folder
        /// (Device/Weapon/&lt;WeaponType&gt;.dat, Device/Effects.dat, Device/Voice/&lt;en_US|ru_RU&gt;.dat).
        /// </summary>
        static PathManager()
        {
            var shippedTemplates = Path.Combine(AppContext.BaseDirectory, "Templates");
            foreach (var file in Directory.Exists(shippedTemplates) ? Directory.GetFiles(shippedTemplates) : new string[0])
            {
                CopyIfMissing(file, Path.Combine(PathManagerVariables.ObrefenTemplatesDirectory, Path.GetFileName(file)));
            }

            var placeholder = Path.Combine(AppContext.BaseDirectory, PathManagerVariables.ResourcePath, "SoundPackPlaceholder.dat");
            var packs = Enum.GetNames(typeof(WeaponType)).Select(x => Path.Combine("Weapon", x)).Append("Effects").Concat(LanguageManager.SupportedLanguages.Select(x => Path.Combine("Voice", x.Replace('-', '_'))));
            foreach (var pack in File.Exists(placeholder) ? packs : new string[0])
            {
                CopyIfMissing(placeholder, Path.Combine(PathManagerVariables.LocalApplicationSoundsDirectory, "Device", pack + ".dat"));
            }
        }

        public static string ObrefenDataDirectory => Ensure(PathManagerVariables.ObrefenDataDirectory);

        public static string ObrefenLogsDirectory => Ensure(Path.Combine(PathManagerVariables.LocalApplicationDataDirectory, LogsDirectoryName));

        public static string ObrefenSoundsDirectory => Ensure(PathManagerVariables.LocalApplicationSoundsDirectory);

        public static string ObrefenPlayerAvatarsDirectory => Ensure(PathManagerVariables.LocalApplicationPlayerAvatarsDirectory);

        public static string ObrefenScenarioAvatarsDirectory => Ensure(PathManagerVariables.LocalApplicationScenarioAvatarsDirectory);

        public static string GetObrefenUpdateDirectory(bool createIfNotExists)
        {
            var directory = PathManagerVariables.LocalApplicationUpdateDirectory;
            return createIfNotExists ? Ensure(directory) : directory;
        }

        public static string GetDesktopDirectory() => Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

        public static string GetPdfReportFileName(DateTime time) => $"ObreFen_GameReport_{time:yyyy-MM-dd_HH-mm-ss}.pdf";

        public static string GetPdfSessionReportFileName(DateTime time) => $"ObreFen_SessionReport_{time:yyyy-MM-dd_HH-mm-ss}.pdf";

        public static string GetTournamentsPdfReportFileName(DateTime time) => $"ObreFen_TournamentsReport_{time:yyyy-MM-dd_HH-mm-ss}.pdf";

        public static string GetJsonStatisticFileName(DateTime gameStartTime) => $"ObreFen_GameStatistic_{gameStartTime:yyyy-MM-dd_HH-mm-ss}.lwa";

        private static string Ensure(string directory)
        {
            Directory.CreateDirectory(directory);
            return directory;
        }

        private static void CopyIfMissing(string source, string target)
        {
            Ensure(Path.GetDirectoryName(target));
            if (!File.Exists(target))
            {
                File.Copy(source, target);
            }
        }
    }
}
