/*
 * The languages the app's sound files come in (LanguageType), and the culture name of the
 * language system scenarios fall back on (LangType.US).
 */
namespace ObreFen.Common
{
    public enum LanguageType
    {
        ru,
        en
    }

    public static class LangType
    {
        public const string US = "en-US";
    }
}
