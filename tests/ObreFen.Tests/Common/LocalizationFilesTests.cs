/*
 * Checks that LocalizationHelper resolves keys to shipped text, and that every supported language
 * file has the same keys with the same {n} placeholders under each key.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ObreFen.Common;
using Xunit;

namespace ObreFen.Tests.Common
{
    public class LocalizationFilesTests
    {
        [Fact]
        public void ShippedLanguagesHoldTheSameKeysAndPlaceholders()
        {
            // The helper finds the shipped text of the current language, and a value formatted into it stays.
            Assert.NotEqual("Common.Error", LocalizationHelper.ErrorTitle);
            Assert.Contains("disk full", string.Format(LocalizationHelper.GetMessageByKey("UserErrorSaving"), "disk full"));

            // Each file becomes a map from key to its sorted placeholders joined by spaces. Blank
            // lines are skipped, each line is split at its first '=', and a repeated key makes
            // ToDictionary throw.
            var languages = LanguageManager.SupportedLanguages.Select(language => File.ReadAllLines(
                    Path.Combine(AppContext.BaseDirectory, PathManagerVariables.LocalizationDirectory, language + ".txt"))
                .Where(x => x.Trim().Length > 0).Select(x => x.Split('=', 2))
                .ToDictionary(x => x[0].Trim(), x => string.Join(" ", Regex.Matches(x[1], @"\{\d+\}").Select(m => m.Value).Order())))
                .ToArray();
            // Every language is compared with the first one, in key order, so a missing key or a
            // changed placeholder set fails the test.
            foreach (var texts in languages.Skip(1))
            {
                Assert.Equal(languages[0].OrderBy(x => x.Key), texts.OrderBy(x => x.Key));
            }
        }
    }
}
