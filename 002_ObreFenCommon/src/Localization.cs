/*
 * The program's language and its texts. LanguageManager holds the current language (the
 * system's when it is one the program ships, else English, until the saved choice is applied)
 * and announces changes.
 * LocalizationHelper looks a key up in the plain text table of the current language,
 * ObreFen.Localization/<language>.txt beside the program (key=text lines). GetByKey gives "" for a
 * missing text (callers then fall back on the name); the title and message helpers give the key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ObreFen.Common
{
    public class LocalizationEventArgs : EventArgs
    {
        public LocalizationEventArgs(CultureInfo cultureInfo)
        {
            CultureInfo = cultureInfo;
        }

        public CultureInfo CultureInfo { get; }
    }

    public class LanguageManager
    {
        public const string ANY_LANGUAGE_CODE = "*";
        public static readonly string[] SupportedLanguages = { "en-US", "ru-RU" };
        private CultureInfo _currentLanguage;

        public static LanguageManager Instance { get; } = new LanguageManager();

        private LanguageManager()
        {
            DefaultLanguage = CultureInfo.GetCultureInfo(SupportedLanguages[0]);
            var system = CultureInfo.CurrentUICulture;
            _currentLanguage = SupportedLanguages.Contains(system.Name) ? system : DefaultLanguage;
        }

        public event EventHandler<LocalizationEventArgs> LocalizationChanged;

        public CultureInfo DefaultLanguage { get; }

        /// <summary>
        /// The language the user chose and the settings saved, when it is one the program ships.
        /// </summary>
        public void ApplySavedLanguage(string language)
        {
            if (SupportedLanguages.Contains(language))
                CurrentLanguage = CultureInfo.GetCultureInfo(language);
        }

        public CultureInfo CurrentLanguage
        {
            get => _currentLanguage;
            set
            {
                _currentLanguage = value;
                LocalizationChanged?.Invoke(this, new LocalizationEventArgs(value));
            }
        }
    }

    public static class LocalizationHelper
    {
        private static readonly Dictionary<string, Dictionary<string, string>> Texts = new Dictionary<string, Dictionary<string, string>>();

        private static Dictionary<string, string> Load(string language)
        {
            var file = Path.Combine(AppContext.BaseDirectory, PathManagerVariables.LocalizationDirectory, language + ".txt");
            return !File.Exists(file) ? new Dictionary<string, string>() : File.ReadLines(file)
                .Select(x => x.Split('=', 2)).Where(x => x.Length == 2).GroupBy(x => x[0].Trim()).ToDictionary(x => x.Key, x => x.Last()[1].Trim());
        }

        public static string ErrorTitle => GetTitleByKey("Common.Error");
        public static string NotificationTitle => GetTitleByKey("Common.Notification");
        public static string OnTitle => GetTitleByKey("Common.On");
        public static string OffTitle => GetTitleByKey("Common.Off");

        public static string GetByKey(string fullKey)
        {
            var language = LanguageManager.Instance.CurrentLanguage.Name;
            lock (Texts)
            {
                if (!Texts.TryGetValue(language, out var texts))
                    Texts.Add(language, texts = Load(language));
                return texts.TryGetValue(fullKey, out var text) ? text : string.Empty;
            }
        }

        public static string GetTitleByKey(string key) => GetOrKey("Title." + key, key);

        public static string GetMessageByKey(string key) => GetOrKey("Message." + key, key);

        public static string GetEnumDescription(Enum value) => value == null ? string.Empty : GetOrKey($"Enum.{value.GetType().Name}.{value}", value.ToString());

        private static string GetOrKey(string fullKey, string fallback)
        {
            var text = GetByKey(fullKey);
            return string.IsNullOrEmpty(text) ? fallback : text;
        }
    }
}
