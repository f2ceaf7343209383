/*
 * Describes the CSV layout of a player record for CsvHelper. Each mapped property gets a header
 * title looked up by key from localization. Birth date, gender and last visit are passed through
 * custom converters.
 */
using ObreFen.Common;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

namespace ObreFen.WPF.Common.Csv
{
    internal class ClientExportPlayerViewModelMap : ClassMap<PlayerViewModel>
    {
        public ClientExportPlayerViewModelMap()
        {
            // Headers are resolved once, when the map is built, so they follow the language that
            // is current at that moment.
            Map(m => m.Name).Index(0).Name(LocalizationHelper.GetTitleByKey("Fullname"));
            // DateCsvConverter writes the birth date in the current language's short date form.
            Map(m => m.BirthDate).Index(1).Name(LocalizationHelper.GetTitleByKey("BirthDate"))
                .TypeConverter(new DateCsvConverter());
            // GenderCsvConverter turns the enum into its description text and back.
            Map(m => m.PlayerGender).Index(2).Name(LocalizationHelper.GetTitleByKey("Gender"))
                .TypeConverter(new GenderCsvConverter());
            Map(m => m.Passport).Index(3).Name(LocalizationHelper.GetTitleByKey("Tournaments.Passport"));
            Map(m => m.PhoneNumber).Index(4).Name(
                LocalizationHelper.GetTitleByKey("Phonenumber"));
            Map(m => m.NickName).Index(5).Name(LocalizationHelper.GetTitleByKey("Nickname"));
            Map(m => m.Email).Index(6).Name(LocalizationHelper.GetTitleByKey("Email"));
            Map(m => m.City).Index(7).Name(LocalizationHelper.GetTitleByKey("City"));
            Map(m => m.Address).Index(8).Name(LocalizationHelper.GetTitleByKey("Tournaments.Address"));
            // LastVisitDateTimeCsvConverter writes an unset DateTime.MinValue as an empty cell.
            Map(m => m.LastVisitDate).Index(9)
                .Name(LocalizationHelper.GetTitleByKey("LastVisit"))
                .TypeConverter(new LastVisitDateTimeCsvConverter());
        }
    }
}
