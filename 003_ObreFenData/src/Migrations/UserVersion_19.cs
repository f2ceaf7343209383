/*
 * Migration 19 moves the display names and descriptions of roles and scenarios out of per-language
 * duplicate rows and into separate localization records. ApplyInner first runs FixDefaultRoles. It
 * then picks a working culture and merges each en-US system role with its other-language
 * counterpart. Next it deletes custom scenarios in other languages and folds copies of system
 * scenarios, and their roles, into localizations. Remaining custom scenarios get the any-language
 * code. The private Delete helpers remove parameter rows before the record that owns them.
 */
using ObreFen.Common;
using ObreFen.Data.Database.Enities;
using LiteDB;
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;

namespace ObreFen.Data.Migrations
{
    [MigrationVersion(19)]
    public class UserVersion_19 : MigrationBase
    {
        protected override void ApplyInner()
        {
            // This must run first: it demotes the old Default roles so the role queries below skip
            // them, and inserts the new en-US/ru-Ru system Default pair that the merge loop then
            // pairs by Code.
            FixDefaultRoles();

            //Get current culture
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            // Name is the full culture tag, for example "ru-RU", compared as-is against
            // LocalizationCode.
            string cultureCode = culture.Name;

            //If there are no system scenarios for current language then use en-US
            int systemScenariosCount = ScenarioData.Count(x => x.IsSystem && x.LocalizationCode == cultureCode);
            string enCultureCode = "en-US";

            // For example, with UI culture "de-DE" and no de-DE system scenarios, en-US becomes
            // the working culture, so en-US custom scenarios are the ones kept below.
            if (systemScenariosCount == 0)
            {
                cultureCode = enCultureCode;
            }

            //Apply new structure for roles
            // 1 insert system roles in both languages saving current roles
            var roles = PlayerRoleData.GetList(x => x.IsSystem && x.Scenario == null && x.LocalizationCode == enCultureCode);

            // ToDictionary throws on a repeated Code, so each code may have at most one non-en-US
            // free-standing system role.
            var oldRoles = PlayerRoleData.GetList(x => x.IsSystem && x.Scenario == null && x.LocalizationCode != enCultureCode).ToDictionary(x => x.Code);

            //Move all system roles to localization     
            foreach (var role in roles)
            {
                // The en-US row becomes the single surviving role, and its own text is kept as the
                // en-US localization.
                PlayerRoleLocalizationData.Insert(new PlayerRoleLocalizationData()
                {
                    PlayerRole = role,
                    DisplayName = role.DisplayName,
                    Description = role.Description,
                    LocalizationCode = role.LocalizationCode,
                });

                // The indexer throws if an en-US system role has no other-language counterpart
                // with the same Code.
                var oldPlayerRole = oldRoles[role.Code];

                PlayerRoleLocalizationData.Insert(new PlayerRoleLocalizationData()
                {
                    PlayerRole = role,
                    DisplayName = oldPlayerRole.DisplayName,
                    Description = oldPlayerRole.Description,
                    LocalizationCode = oldPlayerRole.LocalizationCode,
                });

                // The duplicate is removed only after its text has been copied onto the surviving
                // role.
                DeletePlayerRole(oldPlayerRole);
            }

            //2 remove all custom scenarios for other languages except current language
            foreach (var scenario in ScenarioData.GetList(x => !x.IsSystem && x.LocalizationCode != cultureCode))
            {
                // This also removes the scenario's parameters and roles, so its roles are not
                // localized later.
                DeleteScenario(scenario);
            }

            // Both lists are read after the deletions above, so otherLanguageScenarios holds only
            // system scenarios.
            var systemScenarios = ScenarioData.GetList(x => x.IsSystem && x.LocalizationCode == cultureCode);
            var otherLanguageScenarios = ScenarioData.GetList(x => x.IsSystem && x.LocalizationCode != cultureCode);

            //3 apply new structure for scenarios
            foreach (var scenario in systemScenarios)
            {
                //move systemScenarios to localization
                ScenarioLocalizationData.Insert(new ScenarioLocalizationData()
                {
                    Scenario = scenario,
                    DisplayName = scenario.DisplayName,
                    Description = scenario.Description,
                    LocalizationCode = scenario.LocalizationCode,
                });

                //find copies of system scenario and move this localization to scenario
                foreach (var copyOfScenario in otherLanguageScenarios.Where(x => x.Code == scenario.Code && x.IsReadOnly == scenario.IsReadOnly))
                {
                    // A copy is matched by Code and IsReadOnly, and its text becomes another
                    // localization of the kept scenario.
                    ScenarioLocalizationData.Insert(new ScenarioLocalizationData()
                    {
                        Scenario = scenario,
                        DisplayName = copyOfScenario.DisplayName,
                        Description = copyOfScenario.Description,
                        LocalizationCode = copyOfScenario.LocalizationCode,
                    });

                    // The copy's roles go with it, so only the kept scenario's roles get
                    // localizations in the loop below.
                    DeleteScenario(copyOfScenario);
                }

                //localize roles in scenario
                foreach (var scenRole in scenario.Roles)
                {
                    //find system role with the same code
                    var roleLocs = PlayerRoleData.First(x => x.IsSystem && x.Code == scenRole.Code).Localizations;

                    // Localizations are expected to hold the records inserted for the system role
                    // in the first step.
                    foreach (PlayerRoleLocalizationData roleLoc in roleLocs)
                    {
                        // Each language of the system role gets a record; the scenario role's own
                        // text is used only in its own language. For example, a ru-RU scenario
                        // role gets its own ru-RU text plus the system role's en-US text.
                        PlayerRoleLocalizationData.Insert(new PlayerRoleLocalizationData()
                        {
                            PlayerRole = scenRole,
                            DisplayName = (roleLoc.LocalizationCode == scenRole.LocalizationCode) ? scenRole.DisplayName : roleLoc.DisplayName,
                            Description = (roleLoc.LocalizationCode == scenRole.LocalizationCode) ? scenRole.Description : roleLoc.Description,
                            LocalizationCode = roleLoc.LocalizationCode
                        });
                    }
                }
            }

            //move rest of custom to any localization
            foreach (var scenario in ScenarioData.GetList(x => !x.IsSystem && x.LocalizationCode == cultureCode))
            {
                // Kept custom scenarios have one text only, stored under the any-language code
                // instead of a real culture.
                ScenarioLocalizationData.Insert(new ScenarioLocalizationData()
                {
                    Scenario = scenario,
                    DisplayName = scenario.DisplayName,
                    Description = scenario.Description,
                    LocalizationCode = LanguageManager.ANY_LANGUAGE_CODE,
                });

                // The scenario's roles are tagged the same way, each keeping its own text.
                foreach (var role in scenario.Roles)
                {
                    PlayerRoleLocalizationData.Insert(new PlayerRoleLocalizationData()
                    {
                        PlayerRole = role,
                        DisplayName = role.DisplayName,
                        Description = role.Description,
                        LocalizationCode = LanguageManager.ANY_LANGUAGE_CODE,
                    });
                }
            }
        }

        /// <summary>
        /// Replaces the old Default roles with a new system pair, in en-US and ru-Ru, that has no
        /// Scenario.
        /// </summary>
        private void FixDefaultRoles()
        {
            // Include makes the Scenario reference load with each role read through this query.
            var allScenarious = PlayerRoleData.Include(x => x.Scenario);

            foreach (var role in allScenarious.GetList(x => x.Code == "Default"))
            {
                //Mark old default roles as custom
                role.IsSystem = false;
                // A role whose code is exactly en-US gets the English name; every other code gets
                // the Russian one.
                role.DisplayName = (role.LocalizationCode == "en-US") ? "Default" : "По умолчанию";

                PlayerRoleData.Update(role);
            }

            //Add default roles for new structure
            PlayerRoleData.Insert(new PlayerRoleData()
            {
                Code = "Default",
                Description = "Default role",
                DisplayName = "Default",
                IsSystem = true,
                ImagePath = "pack://application:,,,/Resources/Images/Roles/custom.jpg",
                LocalizationCode = "en-US",
            });

            PlayerRoleData.Insert(new PlayerRoleData()
            {
                Code = "Default",
                Description = "Роль по умолчанию",
                DisplayName = "По умолчанию",
                IsSystem = true,
                ImagePath = "pack://application:,,,/Resources/Images/Roles/custom.jpg",
                LocalizationCode = "ru-Ru",
            });
        }

        /// <summary>
        /// Parameters and roles are deleted before the scenario, so none of them points at a
        /// missing scenario.
        /// </summary>
        private void DeleteScenario(ScenarioData scenario)
        {
            foreach (var scenarioParameter in ScenarioParameterData.GetList(x => x.Scenario.Id == scenario.Id))
            {
                ScenarioParameterData.Delete(scenarioParameter.Id);
            }

            foreach (var role in PlayerRoleData.GetList(x => x.Scenario.Id == scenario.Id))
            {
                DeletePlayerRole(role);
            }

            ScenarioData.Delete(scenario.Id);
        }

        /// <summary>
        /// Removes the weapon's parameters first, then the weapon record.
        /// </summary>
        private void DeleteWeapon(WeaponData weapon)
        {
            foreach (var weaponParameter in WeaponParameterData.GetList(x => x.Weapon.Id == weapon.Id))
            {
                WeaponParameterData.Delete(weaponParameter.Id);
            }

            //If recommended role doesn't belong to a scenario
            if (weapon.RecommendedRole != null && weapon.RecommendedRole.Scenario == null)
            {
                //then delete it too
                PlayerRoleData.Delete(weapon.RecommendedRole.Id);
            }

            WeaponData.Delete(weapon.Id);
        }

        /// <summary>
        /// The role's parameter rows are removed before the role itself.
        /// </summary>
        private void DeletePlayerRole(PlayerRoleData role)
        {
            foreach (var roleParameter in PlayerRoleParameterData.GetList(x => x.PlayerRole.Id == role.Id))
            {
                PlayerRoleParameterData.Delete(roleParameter.Id);
            }

            PlayerRoleData.Delete(role.Id);
        }
    }
}
