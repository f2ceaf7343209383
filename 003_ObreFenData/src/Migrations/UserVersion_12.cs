/*
 * Rewrites selected weapon parameter values in place for two weapon types, pistols and scenario
 * passive bombs. All weapons are loaded once and filtered by WeaponType. For each matching weapon,
 * parameters are looked up by numeric code, the byte value is overwritten and the parameter is
 * saved through WeaponParameterData.Update. Weapons that lack a given code are skipped.
 */
namespace ObreFen.Data.Migrations
{
    using System;
    using System.Linq;

    using ObreFen.Common;
    using ObreFen.Common.Log;
    using ObreFen.Data.Database.Enities;
    using ObreFen.Data.Database.Enities.Enums;

    [MigrationVersion(12)]
    public class UserVersion_12 : MigrationBase
    {
        protected override void ApplyInner()
        {
            var weapons = WeaponData.GetList();

            // This is a deferred query, so it re-filters the loaded weapons list each time a loop
            // below enumerates it; both pistol loops therefore see the same weapons.
            var pistols = weapons.Where(x => x.WeaponType == (int)WeaponType.Pistol);
            // This is the one-byte value 1, the same bytes that BitConverter.GetBytes(true) yields
            // further down.
            var disableValue = new byte[] { 1 };

            foreach (var weapon in pistols)
            {
                // FirstOrDefault takes only the first parameter with this code, so any duplicates
                // keep their old value.
                var needToDisable = weapon.Parameters.FirstOrDefault(x => x.Code == 67305475);
                if (needToDisable != null)
                {
                    needToDisable.Value = disableValue;
                    WeaponParameterData.Update(needToDisable);
                }
            }

            foreach (var weapon in pistols)
            {
                var needToDisableIFAny = weapon.Parameters.FirstOrDefault(x => x.Code == 67305737);
                if (needToDisableIFAny != null)
                {
                    needToDisableIFAny.Value = disableValue;
                    WeaponParameterData.Update(needToDisableIFAny);
                }
            }

            var scenariePassiveBomb = weapons.Where(x => x.WeaponType == (int)WeaponType.ScenariePassiveBomb);
            foreach (var weapon in scenariePassiveBomb)
            {
                var needToDisable = weapon.Parameters.FirstOrDefault(x => x.Code == 67305475);
                if (needToDisable != null)
                {
                    needToDisable.Value = disableValue;
                    WeaponParameterData.Update(needToDisable);
                }
            }

            foreach (var weapon in scenariePassiveBomb)
            {
                var chargeTime = weapon.Parameters.FirstOrDefault(x => x.Code == 67305985);
                if (chargeTime != null)
                {
                    chargeTime.Value = BitConverter.GetBytes(true);
                    WeaponParameterData.Update(chargeTime);
                }
            }

            foreach (var weapon in scenariePassiveBomb)
            {
                var needToDisableIFAny = weapon.Parameters.FirstOrDefault(x => x.Code == 67305738);
                if (needToDisableIFAny != null)
                {
                    // BitConverter.GetBytes(false) is the single byte 0, so this code gets the
                    // opposite value to the other codes set here.
                    needToDisableIFAny.Value = BitConverter.GetBytes(false);
                    WeaponParameterData.Update(needToDisableIFAny);
                }
            }
        }
    }
}
