/*
 * A weapon's parameter record, stored with a LiteDB reference to its weapon; Copy puts a copy of
 * the value onto another weapon.
 */
using LiteDB;
using ObreFen.Data.Database.Enities.Base;

namespace ObreFen.Data.Database.Enities
{
    public class WeaponParameterData : ParameterDataBase<WeaponParameterData>
    {
        [BsonRef]
        public WeaponData Weapon { get; set; }

        public WeaponParameterData Copy(WeaponData weapon)
        {
            var copy = CopyValue();
            copy.Weapon = weapon;
            return copy;
        }
    }
}
