using System.Globalization;
using ObreFen.Common;
using Xunit;

namespace ObreFen.Tests.Common
{
    /// <summary>
    /// Changes the process-wide language, so it joins the collection the language-dependent tests run in.
    /// </summary>
    [Collection("Database")]
    public class LanguageSettingTests
    {
        [Fact]
        public void SavedLanguageIsAppliedAtStart()
        {
            var language = LanguageManager.Instance.CurrentLanguage;
            try
            {
                LanguageManager.Instance.CurrentLanguage = CultureInfo.GetCultureInfo("en-US");
                LanguageManager.Instance.ApplySavedLanguage("ru-RU");
                Assert.Equal("ru-RU", LanguageManager.Instance.CurrentLanguage.Name);
                LanguageManager.Instance.ApplySavedLanguage(null);
                Assert.Equal("ru-RU", LanguageManager.Instance.CurrentLanguage.Name);
            }
            finally
            {
                LanguageManager.Instance.CurrentLanguage = language;
            }
        }
    }
}
