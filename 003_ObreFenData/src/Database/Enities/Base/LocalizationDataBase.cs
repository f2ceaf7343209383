namespace ObreFen.Data.Database.Enities.Base
{
    /// <summary>
    /// The display name and description of a scenario, a player role or a weapon in one language
    /// (LanguageManager.ANY_LANGUAGE_CODE for custom items).
    /// </summary>
    public abstract class LocalizationDataBase<T> : BaseModel<T>
        where T : LocalizationDataBase<T>
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string LocalizationCode { get; set; }
    }
}
