/*
 * Duplicates stored player roles, weapons and scenarios together with their parameter and
 * localization rows, and builds new ones from plain values, writing everything through the
 * entities' static Insert methods. Each copy inserts the new parent record first, then parameter
 * copies pointing at it, then localization rows, so the parent exists before its children
 * reference it. Copying a scenario also copies each of its roles and binds them to the new
 * scenario, so the whole role tree is duplicated. The Insert builders store each setting as its
 * own parameter row: a numeric code plus a byte array made from a single byte or from BitConverter
 * output. SetRecommendedRole links a weapon to a role, either by id or by looking up a system role
 * by code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObreFen.Data.Database.Enities;
using ObreFen.Common;

namespace ObreFen.Data.Extensions
{
    /// <summary>
    /// Holds no state of its own; every method works only through the static data-access members of
    /// the entity types.
    /// </summary>
    public static class EntityCopyExtension
    {
        /// <summary>
        /// Produces a non-system duplicate of a role. Scalar fields are copied, "-Copy" is appended
        /// to the display name, and the copy is attached to the given scenario or, when none is
        /// given, to the original's scenario. Parameters and every localization row of the original
        /// are duplicated and re-pointed at the new role. ScenarioData.Copy calls this once for
        /// each role of the scenario it copies.
        /// </summary>
        public static PlayerRoleData Copy(this PlayerRoleData input, ScenarioData scenario = null)
        {
            // IsSystem is forced false even when the source is a system role, while Code is kept,
            // so lookups of system roles by code still find the original. Example: DisplayName
            // "Sniper" becomes "Sniper-Copy"; a null DisplayName becomes "-Copy", because
            // concatenation treats null as empty.
            var role = new PlayerRoleData
            {
                Code = input.Code,
                Scenario = scenario ?? input.Scenario,
                DisplayName = input.DisplayName + "-Copy",
                Description = input.Description,
                ImagePath = input.ImagePath,
                LocalizationCode = input.LocalizationCode,
                IsSystem = false
            };
            // The role is inserted before its parameters and localizations so that those rows can
            // reference it.
            PlayerRoleData.Insert(role);
            // Each parameter's own Copy receives the new role, so the copies belong to it and not
            // to the source. ToArray runs the lazy projection before the batch insert.
            PlayerRoleParameterData.Insert(input.Parameters.Select(x => x.Copy(role)).ToArray());
            // Localizations are found by the source role's Id; the new role has none yet, so this
            // must read from input.
            var locals = PlayerRoleLocalizationData.GetList(x => x.PlayerRole.Id == input.Id);
            // Every language row is duplicated unchanged; unlike the role's own DisplayName, the
            // localized names get no "-Copy" suffix here.
            foreach (var loc in locals)
            {
                var nloc = new PlayerRoleLocalizationData
                {
                    DisplayName = loc.DisplayName,
                    Description = loc.Description,
                    LocalizationCode = loc.LocalizationCode,
                    PlayerRole = role
                };
                PlayerRoleLocalizationData.Insert(nloc);
            }
            return role;
        }
        /// <summary>
        /// Single-language variant of Copy. It writes one localization row under ANY_LANGUAGE_CODE
        /// built from the requested language's text, so the copy carries that text regardless of
        /// language. The role's own DisplayName is copied without a suffix (null becomes ""); the
        /// suffix goes on the localized name instead.
        /// </summary>
        public static PlayerRoleData CopyCustom(this PlayerRoleData input, string localizationCode, ScenarioData scenario = null)
        {
            var role = new PlayerRoleData
            {
                Code = input.Code,
                Scenario = scenario ?? input.Scenario,
                DisplayName = input.DisplayName ?? "",
                Description = input.Description,
                ImagePath = input.ImagePath,
                LocalizationCode = input.LocalizationCode,
                IsSystem = false
            };
            PlayerRoleData.Insert(role);
            PlayerRoleParameterData.Insert(input.Parameters.Select(x => x.Copy(role)).ToArray());
            // First serves as a single-row lookup; the code treats a null result as meaning the
            // source role has no row for this language.
            var localization = PlayerRoleLocalizationData.First(x => x.PlayerRole.Id == input.Id && x.LocalizationCode == localizationCode);
            // A copied or custom role may lack the requested language, so the text is taken from
            // the system role that shares the same Code. If no such system role exists,
            // localization stays null and the fallbacks below apply.
            if (localization == null)
            {
                var systemRole = PlayerRoleData.First(x => x.IsSystem && x.Code == input.Code);
                if (systemRole != null)
                    localization = PlayerRoleLocalizationData.First(x => x.PlayerRole.Id == systemRole.Id && x.LocalizationCode == localizationCode);
            }
            // Each field falls back on its own. A null or empty localized DisplayName falls back
            // to the role's DisplayName plus "-Copy", and a null or empty Description falls back
            // to "". Example: a localized name "Medic" gives "Medic-Copy"; no localization and a
            // role name "Medic" also gives "Medic-Copy".
            PlayerRoleLocalizationData.Insert(new PlayerRoleLocalizationData()
            {
                DisplayName = !string.IsNullOrEmpty(localization?.DisplayName) ? localization.DisplayName + "-Copy" : input.DisplayName + "-Copy",
                Description = !string.IsNullOrEmpty(localization?.Description) ? localization.Description : "",
                LocalizationCode = LanguageManager.ANY_LANGUAGE_CODE,
                PlayerRole = role
            });
            return role;
        }

        /// <summary>
        /// Duplicates a weapon as a non-system record with the same display name (no suffix),
        /// together with its parameters and all of its localization rows. The recommended role is
        /// resolved before the insert, so the stored record already carries it.
        /// </summary>
        public static WeaponData Copy(this WeaponData input)
        {
            var weapon = new WeaponData
            {
                Code = input.Code,
                DisplayName = input.DisplayName,
                Description = input.Description,
                WeaponType = input.WeaponType,
                LocalizationCode = input.LocalizationCode,
                IsSystem = false
            };
            // Passing the source role's Id makes SetRecommendedRole take the id branch, so the
            // copy points to the very same role record. When the source has no recommended role,
            // both arguments are null and the code lookup runs with a null code.
            weapon.SetRecommendedRole(input.RecommendedRole?.Code, input.RecommendedRole?.Id);
            WeaponData.Insert(weapon);
            // The parameter copies are bound to the new weapon, which was inserted on the line
            // before.
            WeaponParameterData.Insert(input.Parameters.Select(x => x.Copy(weapon)).ToArray());
            // Localizations are read by the source weapon's Id and copied unchanged for each
            // language.
            var locals = WeaponLocalizationData.GetList(x => x.Weapon.Id == input.Id);
            foreach (var loc in locals)
            {
                var nloc = new WeaponLocalizationData
                {
                    DisplayName = loc.DisplayName,
                    Description = loc.Description,
                    LocalizationCode = loc.LocalizationCode,
                    Weapon = weapon
                };
                WeaponLocalizationData.Insert(nloc);
            }
            return weapon;
        }

        /// <summary>
        /// Deep-copies a scenario: the record, its parameters, each role (through the role Copy,
        /// which places the role in the new scenario) and all localization rows. Unlike the role
        /// Copy, the scenario's DisplayName gets no "-Copy" suffix, and null becomes "". IsReadOnly
        /// is carried over, while IsSystem is forced false.
        /// </summary>
        public static ScenarioData Copy(this ScenarioData input)
        {
            var scenario = new ScenarioData
            {
                Code = input.Code,
                DisplayName = input.DisplayName ?? "",
                Description = input.Description,
                ImagePath = input.ImagePath,                
                IsReadOnly = input.IsReadOnly,
                LocalizationCode = input.LocalizationCode,
                IsSystem = false
            };
            // Inserted first so that the parameter and role copies below can reference it.
            ScenarioData.Insert(scenario);
            ScenarioParameterData.Insert(input.Parameters.Select(x => x.Copy(scenario)).ToArray());
            // The resulting list is discarded. ToList is there only to force the lazy Select to
            // run, because Select alone would never call Copy and no roles would be duplicated.
            // Each role copy also duplicates that role's own parameters and localizations.
            input.Roles.Select(x => x.Copy(scenario)).ToList();

            // Localizations are duplicated for every language the source scenario has.
            var locals = ScenarioLocalizationData.GetList(x => x.Scenario.Id == input.Id);
            foreach (var loc in locals)
            {
                var nloc = new ScenarioLocalizationData
                {
                    DisplayName = loc.DisplayName,
                    Description = loc.Description,
                    LocalizationCode = loc.LocalizationCode,
                    Scenario = scenario
                };
                ScenarioLocalizationData.Insert(nloc);
            }

            return scenario;
        }

        /// <summary>
        /// Single-language variant of Copy. The scenario's DisplayName gets "-Copy", each role is
        /// copied with CopyCustom for the same language and bound to the new scenario, and one
        /// localization row is written under ANY_LANGUAGE_CODE.
        /// </summary>
        public static ScenarioData CopyCustom(this ScenarioData input, string localizationCode)
        {
            var scenario = new ScenarioData
            {
                Code = input.Code,
                DisplayName = input.DisplayName + "-Copy",
                Description = input.Description,
                ImagePath = input.ImagePath,
                IsReadOnly = input.IsReadOnly,
                LocalizationCode = input.LocalizationCode,
                IsSystem = false
            };
            ScenarioData.Insert(scenario);
            ScenarioParameterData.Insert(input.Parameters.Select(x => x.Copy(scenario)).ToArray());
            // ToList forces each CopyCustom to run. The new scenario is passed so the role copies
            // attach to it rather than to the original.
            input.Roles.Select(x => x.CopyCustom(localizationCode, scenario)).ToList();
            // Unlike the role variant, there is no fallback to a system scenario; if the source
            // lacks this language, the scenario's own fields are used below.
            var localization = ScenarioLocalizationData.First(x => x.Scenario.Id == input.Id && x.LocalizationCode == localizationCode);
            // The fallbacks here trigger only on null, not on an empty string as in the role
            // variant. Example: a localized name "Capture" gives "Capture-Copy"; a missing
            // localization and a scenario name "Duel" gives "Duel-Copy", and the description then
            // comes from the scenario itself.
            ScenarioLocalizationData.Insert(new ScenarioLocalizationData
            {
                DisplayName = (localization?.DisplayName ?? input.DisplayName) + "-Copy",
                Description = localization?.Description ?? input.Description,
                LocalizationCode = LanguageManager.ANY_LANGUAGE_CODE,
                Scenario = scenario
            });
            return scenario;
        }

        /// <summary>
        /// Builds and stores a weapon from individual settings, one parameter row per setting,
        /// keyed by its ParametersIdentity code. Byte and enum arguments are stored as one-byte
        /// arrays; ushort and bool values go through BitConverter, giving two bytes and one byte in
        /// the machine's byte order. Example: bulletsInCartridgeCount 30 becomes {30, 0} and
        /// fireRate 600 becomes {88, 2} on a little-endian machine.
        /// </summary>
        public static WeaponData InsertWeapon(WeaponType code, string description, string displayName,
                                                            PlayerRoleType recommendedRole, bool isSystem,
                                                            ushort bulletsInCartridgeCount, byte cartridgesCount,
                                                            ReloadWeaponModeType reloadWeaponMode, bool silencerMode,
                                                            byte bulletDamage, ushort fireRate, byte shotsWithCutterCount,
                                                            byte reloadWeaponDurationSec, byte overheatingValue,
                                                            byte breakageDurationSec, bool grenadeLauncherMode,
                                                            byte grenadeCount, byte grenadeDamage,
                                                            byte grenadeFlyDurationSec, byte grenadeReloadDurationSec)
        {
            // Code holds the enum's name and WeaponType its numeric value, so both fields describe
            // the same weapon type.
            var weapon = new WeaponData()
            {
                Code = code.ToString(),
                Description = description,
                DisplayName = displayName,
                IsSystem = isSystem,
                WeaponType = (byte)code
            };
            // No id is passed, so the role is looked up among system roles by the enum name of
            // recommendedRole.
            weapon.SetRecommendedRole(recommendedRole.ToString());
            WeaponData.Update(weapon);
            WeaponData.Insert(weapon);
            // Fifteen rows are collected in argument order and inserted in one batch after the
            // weapon exists, so each can reference it.
            var parameters = new List<WeaponParameterData>();
            parameters.Add(new WeaponParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.BulletsInCartridgeCount,
                Weapon = weapon,
                Value = BitConverter.GetBytes(bulletsInCartridgeCount)
            });
            parameters.Add(new WeaponParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.CartridgesCount,
                Weapon = weapon,
                Value = new[] { cartridgesCount }
            });
            // The reload mode enum is stored as a single byte holding its numeric value.
            parameters.Add(new WeaponParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.ReloadWeaponMode,
                Weapon = weapon,
                Value = new[] { (byte)reloadWeaponMode }
            });
            // BitConverter.GetBytes on a bool gives one byte: 1 for true, 0 for false.
            parameters.Add(new WeaponParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.SilencerMode,
                Weapon = weapon,
                Value = BitConverter.GetBytes(silencerMode)
            });
            parameters.Add(new WeaponParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.BulletDamage,
                Weapon = weapon,
                Value = new[] { bulletDamage }
            });
            // fireRate is a ushort, so it takes two bytes here, unlike the single-byte values
            // around it.
            parameters.Add(new WeaponParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.FireRate,
                Weapon = weapon,
                Value = BitConverter.GetBytes(fireRate)
            });
            parameters.Add(new WeaponParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.ShotsWithCutterCount,
                Weapon = weapon,
                Value = new[] { shotsWithCutterCount }
            });
            // The duration stays in whole seconds, as the argument name says; a single byte limits
            // it to 0–255.
            parameters.Add(new WeaponParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.ReloadWeaponDuration,
                Weapon = weapon,
                Value = new[] { reloadWeaponDurationSec }
            });
            parameters.Add(new WeaponParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.OverheatingValue,
                Weapon = weapon,
                Value = new[] { overheatingValue }
            });
            parameters.Add(new WeaponParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.BreakageDuration,
                Weapon = weapon,
                Value = new[] { breakageDurationSec }
            });
            parameters.Add(new WeaponParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.GrenadeLauncherMode,
                Weapon = weapon,
                Value = BitConverter.GetBytes(grenadeLauncherMode)
            });
            parameters.Add(new WeaponParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.GrenadeCount,
                Weapon = weapon,
                Value = new[] { grenadeCount }
            });
            parameters.Add(new WeaponParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.GrenadeDamage,
                Weapon = weapon,
                Value = new[] { grenadeDamage }
            });
            parameters.Add(new WeaponParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.GrenadeFlyDuration,
                Weapon = weapon,
                Value = new[] { grenadeFlyDurationSec }
            });
            parameters.Add(new WeaponParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.GrenadeReloadDuration,
                Weapon = weapon,
                Value = new[] { grenadeReloadDurationSec }
            });
            // All fifteen weapon rows go in one batch insert.
            WeaponParameterData.Insert(parameters);
            return weapon;
        }

        /// <summary>
        /// Builds and stores a player role from individual settings, writing ten parameter rows.
        /// Byte values become one-byte arrays and ushort values become two-byte arrays in machine
        /// byte order. Durations named with Sec or Ms are stored in those units, with no
        /// conversion.
        /// </summary>
        public static PlayerRoleData InsertRole(PlayerRoleType code, string description, string displayName,
                                                                bool isSystem, string imagePath, ScenarioData scenario,
                                                                byte livesCount, ushort maximumXP, ushort startXP,
                                                                byte autorevivalDurationSec, byte regenerationDurationSec,
                                                                byte bleedingDurationSec, ushort invulnerabilityDurationMs,
                                                                ushort shockDurationMs, ushort maximumBulletsCount,
                                                                byte maximumGrenadeCount, string localizationCode)
        {
            var role = new PlayerRoleData()
            {
                Code = code.ToString(),
                Description = description,
                DisplayName = displayName,
                IsSystem = isSystem,
                ImagePath = imagePath,
                LocalizationCode = localizationCode
            };
            // With a null scenario, Scenario is left unassigned and the role is not tied to any
            // scenario.
            if (scenario != null)
                role.Scenario = scenario;
            PlayerRoleData.Insert(role);
            var parameters = new List<PlayerRoleParameterData>();
            parameters.Add(new PlayerRoleParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.LivesCount,
                PlayerRole = role,
                Value = new[] { livesCount }
            });
            // Example: maximumXP 1000 is stored as {232, 3} on a little-endian machine.
            parameters.Add(new PlayerRoleParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.MaximumXP,
                PlayerRole = role,
                Value = BitConverter.GetBytes(maximumXP)
            });
            parameters.Add(new PlayerRoleParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.StartXP,
                PlayerRole = role,
                Value = BitConverter.GetBytes(startXP)
            });
            parameters.Add(new PlayerRoleParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.AutorevivalDuration,
                PlayerRole = role,
                Value = new[] { autorevivalDurationSec }
            });
            parameters.Add(new PlayerRoleParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.RegenerationDuration,
                PlayerRole = role,
                Value = new[] { regenerationDurationSec }
            });
            parameters.Add(new PlayerRoleParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.BleedingDuration,
                PlayerRole = role,
                Value = new[] { bleedingDurationSec }
            });
            // Invulnerability and shock are in milliseconds and held in a ushort, so they reach at
            // most 65535 ms.
            parameters.Add(new PlayerRoleParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.InvulnerabilityDuration,
                PlayerRole = role,
                Value = BitConverter.GetBytes(invulnerabilityDurationMs)
            });
            parameters.Add(new PlayerRoleParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.ShockDuration,
                PlayerRole = role,
                Value = BitConverter.GetBytes(shockDurationMs)
            });
            parameters.Add(new PlayerRoleParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.MaximumBulletsCount,
                PlayerRole = role,
                Value = BitConverter.GetBytes(maximumBulletsCount)
            });
            parameters.Add(new PlayerRoleParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.MaximumGrenadeCount,
                PlayerRole = role,
                Value = new[] { maximumGrenadeCount }
            });
            // Inserted after the role so that each of the ten rows references a stored role.
            PlayerRoleParameterData.Insert(parameters);
            return role;
        }

        /// <summary>
        /// Builds and stores a scenario with fourteen parameter rows. Bools become one byte, enums
        /// and brightness become single bytes, and int values become four bytes in machine byte
        /// order. The point values and the team count are marked HasSign true, while the scenario
        /// type is stored with HasSign false.
        /// </summary>
        public static ScenarioData InsertScenario(string code, string description, string displayName,
                                                                string imagePath, bool isSystem, ScenarioType type,
                                                                bool isReadOnly, bool friendlyFire,
                                                                IRSensorModeType iRSensorMode, byte backgroundBrightness,
                                                                DamageGlowColor damagedGlowColor, bool restoreCartridgesOnRevive,
                                                                bool vampireMode, int teamsCount, int statisticRefreshDelaySec,
                                                                int deathPoints, int fragPoints, int killTeammatePoints,
                                                                int hitPoints, int revivePoints, string localizationCode)
        {
            // A scenario of type System is read-only whatever isReadOnly says; every other type
            // takes the argument as given.
            var scenario = new ScenarioData
            {
                Code = code,
                DisplayName = displayName,
                ImagePath = imagePath,
                Description = description,
                IsReadOnly = type == ScenarioType.System ? true : isReadOnly,
                IsSystem = isSystem,
                LocalizationCode = localizationCode
            };
            ScenarioData.Insert(scenario);
            var parameters = new List<ScenarioParameterData>();
            parameters.Add(new ScenarioParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.FriendlyFire,
                Scenario = scenario,
                Value = BitConverter.GetBytes(friendlyFire)
            });
            parameters.Add(new ScenarioParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.IRSensorMode,
                Scenario = scenario,
                Value = new[] { (byte)iRSensorMode }
            });
            parameters.Add(new ScenarioParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.BackgroundBrightness,
                Scenario = scenario,
                Value = new byte[] { backgroundBrightness }
            });
            parameters.Add(new ScenarioParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.DamagedGlowColor,
                Scenario = scenario,
                Value = new[] { (byte)damagedGlowColor }
            });
            parameters.Add(new ScenarioParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.RestoreCartridgesOnRevive,
                Scenario = scenario,
                Value = BitConverter.GetBytes(restoreCartridgesOnRevive)
            });
            parameters.Add(new ScenarioParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.VampireMode,
                Scenario = scenario,
                Value = BitConverter.GetBytes(vampireMode)
            });
            // StatisticRefreshDelay is an int, so it takes four bytes, unlike the one- and
            // two-byte durations used for weapons and roles.
            parameters.Add(new ScenarioParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.StatisticRefreshDelay,
                Scenario = scenario,
                Value = BitConverter.GetBytes(statisticRefreshDelaySec)
            });
            // Negative values are kept in two's complement; for example, deathPoints -1 is stored
            // as {255, 255, 255, 255}.
            parameters.Add(new ScenarioParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.DeathPoints,
                Scenario = scenario,
                HasSign = true,
                Value = BitConverter.GetBytes(deathPoints)
            });
            parameters.Add(new ScenarioParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.FragPoints,
                Scenario = scenario,
                HasSign = true,
                Value = BitConverter.GetBytes(fragPoints)
            });
            parameters.Add(new ScenarioParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.KillTeammatePoints,
                Scenario = scenario,
                HasSign = true,
                Value = BitConverter.GetBytes(killTeammatePoints)
            });
            parameters.Add(new ScenarioParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.HitPoints,
                Scenario = scenario,
                HasSign = true,
                Value = BitConverter.GetBytes(hitPoints)
            });
            parameters.Add(new ScenarioParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.RevivePoints,
                Scenario = scenario,
                HasSign = true,
                Value = BitConverter.GetBytes(revivePoints)
            });
            // teamsCount is an int, so it is stored as four bytes.
            parameters.Add(new ScenarioParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.TeamsCount,
                Scenario = scenario,
                HasSign = true,
                Value = BitConverter.GetBytes(teamsCount)
            });
            // The scenario type is stored as a parameter as well as deciding IsReadOnly above.
            parameters.Add(new ScenarioParameterData()
            {
                Code = (uint)ParametersIdentity.Parameters.ScenarioType,
                Scenario = scenario,
                HasSign = false,
                Value = BitConverter.GetBytes((int)type)
            });

            // The fourteen rows are inserted together, after the scenario record they reference.
            ScenarioParameterData.Insert(parameters);

            return scenario;
        }

        /// <summary>
        /// Sets RecommendedRole on the object without storing it; in the calls shown, the weapon is
        /// inserted afterwards. When an id is given, that exact role is fetched, whether or not it
        /// is a system role. Otherwise a system role whose Code equals recommendedRoleCode is
        /// looked up, so a copied, non-system role is never chosen by code.
        /// </summary>
        public static void SetRecommendedRole(this WeaponData input, string recommendedRoleCode, int? recommendedRoleId = null)
        {
            if (recommendedRoleId != null)
            {
                input.RecommendedRole = PlayerRoleData.GetById(recommendedRoleId.Value);
            }
            else
            {
                input.RecommendedRole = PlayerRoleData.First(x => x.IsSystem && x.Code == recommendedRoleCode);
            }
        }
    }
}
