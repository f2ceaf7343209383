/*
 * Converts dates to and from CSV text with the current language's short date pattern ("d"). A file
 * reads back correctly only under the language it was written in.
 */
using ObreFen.Common;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using System;

namespace ObreFen.WPF.Common.Csv
{
    class DateCsvConverter : TypeConverter<DateTime>
    {
        public override DateTime ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
        {
            if (DateTime.TryParseExact(text, "d", LanguageManager.Instance.CurrentLanguage, System.Globalization.DateTimeStyles.None, out DateTime d))
            {
                return d;
            }
            // Text that does not match the pattern, including an empty cell, becomes
            // DateTime.MinValue instead of raising an error.
            return DateTime.MinValue;
        }

        public override string ConvertToString(DateTime value, IWriterRow row, MemberMapData memberMapData)
        {
            return value.ToString("d", LanguageManager.Instance.CurrentLanguage);
        }
    }
}
