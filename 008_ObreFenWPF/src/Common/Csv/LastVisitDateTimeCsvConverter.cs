/*
 * Converts last-visit timestamps with the current language's general date and short time pattern
 * ("g"). DateTime.MinValue means no visit in both directions.
 */
using ObreFen.Common;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using System;

namespace ObreFen.WPF.Common.Csv
{
    class LastVisitDateTimeCsvConverter : TypeConverter<DateTime>
    {
        public override DateTime ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
        {
            if (DateTime.TryParseExact(text, "g", LanguageManager.Instance.CurrentLanguage, System.Globalization.DateTimeStyles.None, out DateTime d))
            {
                return d;
            }
            return DateTime.MinValue;
        }

        public override string ConvertToString(DateTime value, IWriterRow row, MemberMapData memberMapData)
        {
            // MinValue is written as an empty cell, and reading an empty or unparsable cell
            // returns MinValue, so a missing visit survives a round trip.
            if (value == DateTime.MinValue)
            {
                return "";
            }
            return value.ToString("g", LanguageManager.Instance.CurrentLanguage);
        }
    }
}
