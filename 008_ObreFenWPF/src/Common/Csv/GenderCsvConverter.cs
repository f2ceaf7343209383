/*
 * Maps GenderType values to their descriptions and back for CSV. A static dictionary keyed by the
 * lowercased description is built before first use. It is rebuilt whenever LanguageManager reports
 * a localization change, so lookups follow the current language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;
using CsvHelper;
using CsvHelper.TypeConversion;

namespace ObreFen.WPF.Common.Csv
{
    internal class GenderCsvConverter : TypeConverter<GenderType>
    {
        private static Dictionary<string, GenderType> _genderTypeMap;

        static GenderCsvConverter()
        {
            InitDictionary();
            // The handler is static, so it stays subscribed for the life of the process.
            LanguageManager.Instance.LocalizationChanged += OnLocalizationChanged;
        }

        private static void OnLocalizationChanged(object sender, LocalizationEventArgs eventArgs)
        {
            InitDictionary();
        }

        private static void InitDictionary()
        {
            // ToDictionary throws if two enum values share the same lowercased description.
            _genderTypeMap = Enum.GetValues(typeof(GenderType)).Cast<GenderType>()
                .ToDictionary((k) => k.GetEnumDescription().ToLowerInvariant());
        }

        public override GenderType ConvertFromString(string text, IReaderRow row, CsvHelper.Configuration.MemberMapData memberMapData)
        {
            // Both the keys and the input are lowercased, so matching ignores case; unknown text
            // becomes GenderType.Undefined.
            var genderString = text.ToLowerInvariant();
            if (!_genderTypeMap.ContainsKey(genderString))
            {
                return GenderType.Undefined;
            }
            return _genderTypeMap[genderString];
        }

        public override string ConvertToString(GenderType value, IWriterRow row, CsvHelper.Configuration.MemberMapData memberMapData)
        {
            return value.GetEnumDescription();
        }
    }
}
