/*
 * The application's own settings, kept as JSON in settings.json under PathManager's data folder.
 * Instance loads the file on first use (defaults when it is missing or unreadable); SaveChanges
 * writes every value back.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using ObreFen.Common;
using ObreFen.UpdateProvider.Core;

namespace ObreFen.WPF
{
    public class SettingsModel
    {
        /// <summary>
        /// Load runs once, on the first read of Instance. Lazy's default thread-safety mode makes
        /// concurrent first reads wait for that single load.
        /// </summary>
        private static readonly Lazy<SettingsModel> _instance = new Lazy<SettingsModel>(Load);

        public static SettingsModel Instance => _instance.Value;

        private static string FilePath => Path.Combine(PathManager.ObrefenDataDirectory, "settings.json");

        public bool UseDebugService { get; set; }
        public bool HasAdminAccess { get; set; }
        /// <summary>
        /// The initializers act as defaults. Json.NET creates the object with them and overwrites
        /// only the properties present in the file.
        /// </summary>
        public bool AutoSelectUpdateServer { get; set; } = true;
        public string UpdateServerUrl { get; set; }
        /// <summary>
        /// Stored as the enum member's name, not its number.
        /// </summary>
        public string UpdateToReleaseType { get; set; } = ReleaseType.Main.ToString();
        public bool IsFiscalStatsRequired { get; set; }
        public bool ShowFiscalStatsAfterSessionEnd { get; set; }
        public bool ResetMobilePlayerOnSessionFinished { get; set; }
        public bool UseComplexNameAsNickname { get; set; }
        public bool PlayerIdFromSettings { get; set; }
        public int DynamicEventsShowDurationSec { get; set; } = 5;
        public string WifiSSID { get; set; }
        public string WifiPassword { get; set; }
        public string ClubId { get; set; }
        public string ClubName { get; set; }
        public string GameServerToken { get; set; }
        public string Language { get; set; }

        private static SettingsModel Load()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    // A file holding the JSON literal null deserializes to null and is replaced by
                    // defaults.
                    return JsonConvert.DeserializeObject<SettingsModel>(File.ReadAllText(FilePath)) ?? new SettingsModel();
                }
            }
            catch (Exception ex)
            {
                // A read or parse failure is logged and falls through to defaults. The file itself
                // is left as it was.
                LogManager.ServerLog.Exception(ex);
            }
            return new SettingsModel();
        }

        public void SaveChanges()
        {
            // The lock on this instance keeps two saves from writing the file at once. Write
            // errors are not caught here and reach the caller.
            lock (this)
            {
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
            }
        }
    }
}
