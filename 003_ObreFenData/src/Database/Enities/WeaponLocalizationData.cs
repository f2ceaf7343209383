/*
 * A localized text entry tied by a LiteDB reference to one weapon.
 */
using LiteDB;
using ObreFen.Data.Database.Enities.Base;

namespace ObreFen.Data.Database.Enities
{
    public class WeaponLocalizationData : LocalizationDataBase<WeaponLocalizationData>
    {
        [BsonRef]
        public WeaponData Weapon { get; set; }
    }
}
