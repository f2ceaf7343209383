/*
 * Builds the per-machine and per-user folder paths that the program and its updater use. Each path
 * joins a system special folder with fixed company and application folder names, then adds a
 * subfolder for each kind of content. Every computed getter rebuilds its path on each read and
 * creates nothing on disk, so callers such as the updater's path helper create folders themselves.
 * The public constants give fixed names and locations that other code uses directly.
 */
using System;
using System.IO;

namespace ObreFen.Common
{
    public static class PathManagerVariables
    {
        public const string LocalizationDirectory = "ObreFen.Localization";
        public const string MainEntryAssemblyName = "ObreFen";
        public const string ReportDirectory = "ObreFen.Report";

        /// <summary>
        /// This is under the machine-wide shared data folder, so all users see it, while the local
        /// paths below are per user.
        /// </summary>
        public static string CommonApplicationDataDirectory
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CompanyDirectoryName, ApplicationDirectoryName);
            }
        }

        public static string LocalApplicationDataDirectory
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CompanyDirectoryName, ApplicationDirectoryName);
            }
        }

        /// <summary>
        /// Built on LocalApplicationDataDirectory, so it always equals that root plus the subfolder
        /// name.
        /// </summary>
        public static string ObrefenApplicationSoundDirectory
        {
            get
            {
                return Path.Combine(LocalApplicationDataDirectory, ApplicationSoundDirectoryName);
            }
        }

        public static string ObrefenTemplatesDirectory
        {
            get
            {
                return Path.Combine(LocalApplicationDataDirectory, TemplatesDirectoryName);
            }
        }

        /// <summary>
        /// Repeats the root inline instead of reusing LocalApplicationDataDirectory, but still
        /// gives that same root plus the update subfolder, for example &lt;local app
        /// data&gt;\&lt;company&gt;\&lt;app&gt;\Update.
        /// </summary>
        public static string LocalApplicationUpdateDirectory
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CompanyDirectoryName, ApplicationDirectoryName, UpdateDirectoryName);
            }
        }
        
        
        /// <summary>
        /// This is a different folder from ObrefenApplicationSoundDirectory: the two use different
        /// subfolder names under the same root.
        /// </summary>
        public static string LocalApplicationSoundsDirectory
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CompanyDirectoryName, ApplicationDirectoryName, SoundsDirectoryName);
            }
        }

        public static string LocalApplicationPlayerAvatarsDirectory
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CompanyDirectoryName, ApplicationDirectoryName, AvatarsDirectoryName);
            }
        }

        public static string LocalApplicationScenarioAvatarsDirectory
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CompanyDirectoryName, ApplicationDirectoryName, ScenarioAvatarsDirectoryName);
            }
        }

        /// <summary>
        /// Unlike the computed getters, this is evaluated once when the class is first initialized
        /// and then kept for the life of the process.
        /// </summary>
        public static string ObrefenDataDirectory { get; } = PathManagerVariables.LocalApplicationDataDirectory;

        /// <summary>
        /// These private names are only reached through the properties above.
        /// </summary>
        private const string ApplicationDirectoryName = "Obrefen";
        private const string CompanyDirectoryName = "Renvilix";
        private const string CacheDirectoryName = "Cache";
        private const string UpdateDirectoryName = "Update";
        private const string SoundsDirectoryName = "SoundsNew";
        private const string AvatarsDirectoryName = "Avatars";
        private const string ScenarioAvatarsDirectoryName = "ScenarioAvatars";
        private const string ApplicationSoundDirectoryName = "ApplicationSound";
        private const string TemplatesDirectoryName = "Templates";
        public const string ResourcePath = "Resources";
        public const string MainAssemblyName = "ObreFen.WPF";
        public const string UpdaterExecutableFileName = "ObreFen.Updater.exe";
        public const string DownloadedUpdateTempFileName = "_temp.zip";
        public const string UpdateBaseUrlRu = "http://localhost:8082/";
        public const string UpdateBaseUrlOther = "http://127.0.0.1:8082/";

    }
}
