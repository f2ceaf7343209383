/*
 * Brings the LiteDB store to version 1 by creating lookup indexes and then inserting the built-in
 * data: player roles in an en-US and a ru-Ru variant, a weapon list inserted once with no locale,
 * and ten game scenarios for each locale. ApplyInner fixes the order. Roles come first because
 * every scenario method reads back the system roles of its locale and copies them onto the
 * scenario it has just inserted. Each scenario method then stores a second copy of that scenario,
 * flagged as system and editable. All writes go through the static EntityCopyExtension helpers and
 * BaseModel<T> collections, and the class keeps no fields of its own.
 */
using System;
using LiteDB;
using ObreFen.Common;
using ObreFen.Data.Database.Enities;
using ObreFen.Data.Extensions;
using ObreFen.Data.Database;

namespace ObreFen.Data.Migrations
{
    /// <summary>
    /// Миграция базы данных из версии (-1) до версии 1
    /// </summary>
    [MigrationVersion(1)]
    public class UserVersion_1 : MigrationBase
    {
        /// <summary>
        /// Применение миграции
        /// </summary>
        protected override void ApplyInner()
        {
            //  Создадим индексы
            BaseModel<PlayerRoleData>.GetCollection().EnsureIndex("Scenario");
            // Indexes are ensured before any insert. WeaponData gets a Scenario index, as the role
            // collection above does. LiteDB's EnsureIndex creates an index only when the field has
            // none, so running these lines against collections that already have them adds
            // nothing.
            BaseModel<WeaponData>.GetCollection().EnsureIndex("Scenario");
            // Scenario parameters are also looked up by their owning scenario, so they use the
            // same indexed field name.
            BaseModel<ScenarioParameterData>.GetCollection().EnsureIndex("Scenario");
            // The parameter collections of roles and, on the next line, of weapons are indexed by
            // their owner fields, PlayerRole and Weapon, not by Scenario. A query filtering on any
            // other field gets no help from these two indexes.
            BaseModel<PlayerRoleParameterData>.GetCollection().EnsureIndex("PlayerRole");
            BaseModel<WeaponParameterData>.GetCollection().EnsureIndex("Weapon");

            //  Создадим обязательные роли
            this.InsertBaseRoles();
            //  Добавим оружие
            this.InsertArsenal();
            //  Пакет с игровыми режимами
            this.InsertTeamBattleScenarioRu();
            // The Russian block runs only after roles and weapons have been inserted. Each method
            // in it queries roles whose LocalizationCode equals ru-Ru at the moment it runs, so a
            // role inserted after a given call is not copied by that call.
            this.InsertControlPointsCaptureScenarioRu();
            this.InsertRoyalBattleScenarioRu();
            this.InsertWarOfTheWorldsScenarioRu();
            this.InsertLastHeroScenarioRu();
            this.InsertVampiresZombiesScenarioRu();
            this.InsertNightWatchScenarioRu();
            this.InsertVampiresWerewolvesScenarioRu();
            this.InsertStandoffScenarioRu();
            this.InsertHungerGamesScenarioRu();

            // The English block repeats the ten calls in the same order with en-US data. The id
            // names repeat as well, so each id name is inserted once per locale.
            this.InsertTeamBattleScenarioEn();
            this.InsertControlPointsCaptureScenarioEn();
            this.InsertRoyalBattleScenarioEn();
            this.InsertWarOfTheWorldsScenarioEn();
            this.InsertLastHeroScenarioEn();
            this.InsertVampiresZombiesScenarioEn();
            this.InsertNightWatchScenarioEn();
            this.InsertVampiresWerewolvesScenarioEn();
            this.InsertStandoffScenarioEn();
            // HungerGames is the last call. Any scenario method added later must also run after
            // InsertBaseRoles, or its role query will not see the roles that method inserts.
            this.InsertHungerGamesScenarioEn();
        }

        /// <summary>
        /// Создание ролей при инициализации базы данных
        /// </summary>
        private void InsertBaseRoles()
        {
            //  Eng
            //  Sniper
            EntityCopyExtension.InsertRole(PlayerRoleType.Sniper,
                String.Empty, "Sniper", true, "pack://application:,,,/Resources/Images/Roles/sniper.jpg", null,
                99, 100, 100, 0, 30, 15, 3000, 5000, 300, 3, "en-US");
            //  Ru
            EntityCopyExtension.InsertRole(PlayerRoleType.Sniper,
                String.Empty, "Снайпер", true, "pack://application:,,,/Resources/Images/Roles/sniper.jpg", null,
                99, 100, 100, 0, 30, 15, 3000, 5000, 300, 3, "ru-Ru");

            //  Eng
            //  StormTrooper
            EntityCopyExtension.InsertRole(PlayerRoleType.StormTrooper,
                String.Empty, "Storm Trooper", true, "pack://application:,,,/Resources/Images/Roles/stormtrooper.jpg", null,
                99, 300, 200, 0, 40, 15, 3000, 10000, 200, 3, "en-US");
            //  Ru
            EntityCopyExtension.InsertRole(PlayerRoleType.StormTrooper,
                String.Empty, "Штурмовик", true, "pack://application:,,,/Resources/Images/Roles/stormtrooper.jpg", null,
                99, 300, 200, 0, 40, 15, 3000, 10000, 200, 3, "ru-Ru");

            //  Eng
            //  Scout
            EntityCopyExtension.InsertRole(PlayerRoleType.Scout,
                String.Empty, "Scout", true, "pack://application:,,,/Resources/Images/Roles/scout.jpg", null,
                99, 100, 100, 0, 30, 15, 3000, 5000, 300, 3, "en-US");
            //  Ru
            EntityCopyExtension.InsertRole(PlayerRoleType.Scout,
                String.Empty, "Разведчик", true, "pack://application:,,,/Resources/Images/Roles/scout.jpg", null,
                99, 100, 100, 0, 30, 15, 3000, 5000, 300, 3, "ru-Ru");

            //  Eng
            //  MachineGunner
            EntityCopyExtension.InsertRole(PlayerRoleType.MachineGunner,
                String.Empty, "Machine-Gunner", true, "pack://application:,,,/Resources/Images/Roles/machinegunner.jpg", null,
                99, 300, 200, 0, 40, 15, 3000, 10000, 200, 3, "en-US");
            //  Ru
            EntityCopyExtension.InsertRole(PlayerRoleType.MachineGunner,
                String.Empty, "Пулеметчик", true, "pack://application:,,,/Resources/Images/Roles/machinegunner.jpg", null,
                99, 300, 200, 0, 40, 15, 3000, 10000, 200, 3, "ru-Ru");

            //  Eng
            //  Commander
            EntityCopyExtension.InsertRole(PlayerRoleType.Commander,
                String.Empty, "Commander", true, "pack://application:,,,/Resources/Images/Roles/commander.jpg", null,
                99, 100, 100, 0, 25, 15, 5000, 3000, 300, 3, "en-US");
            //  Ru
            EntityCopyExtension.InsertRole(PlayerRoleType.Commander,
                String.Empty, "Командир", true, "pack://application:,,,/Resources/Images/Roles/commander.jpg", null,
                99, 100, 100, 0, 25, 15, 5000, 3000, 300, 3, "ru-Ru");

            //  Eng
            //  Engineer
            EntityCopyExtension.InsertRole(PlayerRoleType.Engineer,
                String.Empty, "Engineer", true, "pack://application:,,,/Resources/Images/Roles/engineer.jpg", null,
                99, 200, 100, 0, 30, 15, 3000, 5000, 50, 10, "en-US");
            //  Ru
            EntityCopyExtension.InsertRole(PlayerRoleType.Engineer,
                String.Empty, "Инженер", true, "pack://application:,,,/Resources/Images/Roles/engineer.jpg", null,
                99, 200, 100, 0, 30, 15, 3000, 5000, 50, 10, "ru-Ru");

            //  Eng
            //  Medic
            EntityCopyExtension.InsertRole(PlayerRoleType.Medic,
                String.Empty, "Medic", true, "pack://application:,,,/Resources/Images/Roles/medic.jpg", null,
                99, 200, 100, 0, 30, 15, 3000, 5000, 50, 3, "en-US");
            //  Ru
            EntityCopyExtension.InsertRole(PlayerRoleType.Medic,
                String.Empty, "Медик", true, "pack://application:,,,/Resources/Images/Roles/medic.jpg", null,
                99, 200, 100, 0, 30, 15, 3000, 5000, 50, 3, "ru-Ru");
        }
        /// <summary>
        /// Создание арсенала вооружения для первого запуска игры
        /// </summary>
        private void InsertArsenal()
        {
            // Each InsertWeapon call stores one weapon with its WeaponType, two texts and the
            // PlayerRoleType it belongs to. There is no localization code argument, so the arsenal
            // is inserted once for both languages. Several arguments are the same in every row:
            // ReloadWeaponModeType.UnusedBullets, the fifth argument true, the ninth false, the
            // fifteenth 3 and the closing false, 0, 100, 1, 7. This WeaponType.Unknown row is the
            // only one whose two texts differ. It is also the only one with 200 rather than 0 as
            // its fourteenth argument.
            EntityCopyExtension.InsertWeapon(WeaponType.Unknown,                "For any weapon' type", "General", PlayerRoleType.Commander, true, 30, 10, ReloadWeaponModeType.UnusedBullets, false, 25, 550, 3, 3, 200, 3, false, 0, 100, 1, 7);
            // Predator matches the Unknown row except for three things: the role type, 12 instead
            // of 10 as the seventh argument, and 0 in the fourteenth.
            EntityCopyExtension.InsertWeapon(WeaponType.Predator,               "Predator", "Predator", PlayerRoleType.StormTrooper, true, 30, 12, ReloadWeaponModeType.UnusedBullets, false, 25, 550, 3, 3, 0, 3, false, 0, 100, 1, 7);
            // The three assault rifles and Terminator below share every number. Against Predator
            // they raise the eleventh argument from 550 to 560 and the twelfth from 3 to 30, so
            // only the WeaponType and the texts tell them apart.
            EntityCopyExtension.InsertWeapon(WeaponType.AssaultRifleRu,         "Assault rifle, Automatic Rifle, Automatic Carbine (Ru)",            "Assault rifle, Automatic Rifle, Automatic Carbine (Ru)", PlayerRoleType.StormTrooper, true, 30, 12, ReloadWeaponModeType.UnusedBullets, false, 25, 560, 30, 3, 0, 3, false, 0, 100, 1, 7);
            EntityCopyExtension.InsertWeapon(WeaponType.AssaultRifleEu,         "Assault rifle, Automatic Rifle, Automatic Carbine (Eu)", "Assault rifle, Automatic Rifle, Automatic Carbine (Eu)", PlayerRoleType.StormTrooper, true, 30, 12, ReloadWeaponModeType.UnusedBullets, false, 25, 560, 30, 3, 0, 3, false, 0, 100, 1, 7);
            EntityCopyExtension.InsertWeapon(WeaponType.AssaultRifleUsa,        "Assault rifle, Automatic Rifle, Automatic Carbine (Usa)", "Assault rifle, Automatic Rifle, Automatic Carbine (Usa)", PlayerRoleType.StormTrooper, true, 30, 12, ReloadWeaponModeType.UnusedBullets, false, 25, 560, 30, 3, 0, 3, false, 0, 100, 1, 7);
            EntityCopyExtension.InsertWeapon(WeaponType.Terminator,             "TERMINATOR", "TERMINATOR", PlayerRoleType.StormTrooper, true, 30, 12, ReloadWeaponModeType.UnusedBullets, false, 25, 560, 30, 3, 0, 3, false, 0, 100, 1, 7);
            // Warrior keeps 3 in the twelfth argument like Predator, but has 750 in the eleventh,
            // the highest value any row puts in that slot. Ranger on the next line uses 600 and
            // 30.
            EntityCopyExtension.InsertWeapon(WeaponType.Warrior,                "Warrior", "Warrior", PlayerRoleType.StormTrooper, true, 30, 12, ReloadWeaponModeType.UnusedBullets, false, 25, 750, 3, 3, 0, 3, false, 0, 100, 1, 7);
            EntityCopyExtension.InsertWeapon(WeaponType.Ranger,                 "Ranger", "Ranger", PlayerRoleType.StormTrooper, true, 30, 12, ReloadWeaponModeType.UnusedBullets, false, 25, 600, 30, 3, 0, 3, false, 0, 100, 1, 7);
            // Phoenix and both submachine guns are bound to the Medic role type and use 620 in the
            // eleventh argument. Phoenix differs from the two guns only by 3 instead of 30 in the
            // twelfth.
            EntityCopyExtension.InsertWeapon(WeaponType.Phoenix,                "Phoenix", "Phoenix", PlayerRoleType.Medic, true, 30, 12, ReloadWeaponModeType.UnusedBullets, false, 25, 620, 3, 3, 0, 3, false, 0, 100, 1, 7);
            EntityCopyExtension.InsertWeapon(WeaponType.SubmachineGunRu,        "Submachine Gun (Ru)", "Submachine Gun (Ru)", PlayerRoleType.Medic, true, 30, 12, ReloadWeaponModeType.UnusedBullets, false, 25, 620, 30, 3, 0, 3, false, 0, 100, 1, 7);
            EntityCopyExtension.InsertWeapon(WeaponType.SubmachineGunWo,        "Submachine Gun (Wo)", "Submachine Gun (Wo)", PlayerRoleType.Medic, true, 30, 12, ReloadWeaponModeType.UnusedBullets, false, 25, 620, 30, 3, 0, 3, false, 0, 100, 1, 7);
            // Pistol and Hornet are identical apart from type and texts. Both have 10 in the sixth
            // and seventh arguments, 300 in the eleventh, and 2 in the thirteenth, the lowest
            // value in that slot.
            EntityCopyExtension.InsertWeapon(WeaponType.Pistol,                 "Pistol", "Pistol", PlayerRoleType.Scout, true, 10, 10, ReloadWeaponModeType.UnusedBullets, false, 25, 300, 3, 2, 0, 3, false, 0, 100, 1, 7);
            EntityCopyExtension.InsertWeapon(WeaponType.Hornet,                 "Hornet", "Hornet", PlayerRoleType.Scout, true, 10, 10, ReloadWeaponModeType.UnusedBullets, false, 25, 300, 3, 2, 0, 3, false, 0, 100, 1, 7);
            // The sniper rows use 50, or 75 for SniperLarge, in the tenth argument, where most
            // rows have 25. Light and Medium share every number. Large has 10 instead of 20 in the
            // sixth argument, 3 instead of 1 in the twelfth and 3 instead of 4 in the thirteenth.
            EntityCopyExtension.InsertWeapon(WeaponType.SniperLight,            "Sniper Light", "Sniper Light", PlayerRoleType.Sniper, true, 20, 10, ReloadWeaponModeType.UnusedBullets, false, 50, 400, 1, 4, 0, 3, false, 0, 100, 1, 7);
            EntityCopyExtension.InsertWeapon(WeaponType.SniperMedium,           "Sniper Medium", "Sniper Medium", PlayerRoleType.Sniper, true, 20, 10, ReloadWeaponModeType.UnusedBullets, false, 50, 400, 1, 4, 0, 3, false, 0, 100, 1, 7);
            EntityCopyExtension.InsertWeapon(WeaponType.SniperLarge,            "Sniper Large", "Sniper Large", PlayerRoleType.Sniper, true, 10, 10, ReloadWeaponModeType.UnusedBullets, false, 75, 400, 3, 3, 0, 3, false, 0, 100, 1, 7);
            // Both machine guns have 75 in the sixth argument, the largest value there, together
            // with 35 in the tenth, 640 in the eleventh and 5 in the thirteenth.
            EntityCopyExtension.InsertWeapon(WeaponType.MachineGunRu,           "Machine Gun (Ru)", "Machine Gun (Ru)", PlayerRoleType.MachineGunner, true, 75, 10, ReloadWeaponModeType.UnusedBullets, false, 35, 640, 30, 5, 0, 3, false, 0, 100, 1, 7);
            EntityCopyExtension.InsertWeapon(WeaponType.MachineGunWo,           "Machine Gun (Wo)", "Machine Gun (Wo)", PlayerRoleType.MachineGunner, true, 75, 10, ReloadWeaponModeType.UnusedBullets, false, 35, 640, 30, 5, 0, 3, false, 0, 100, 1, 7);
            // Shotgun and the grenade launcher below are the two rows bound to the Engineer role
            // type.
            EntityCopyExtension.InsertWeapon(WeaponType.Shotgun,                "Shotgun", "Shotgun", PlayerRoleType.Engineer, true, 8, 10, ReloadWeaponModeType.UnusedBullets, false, 40, 500, 1, 4, 0, 3, false, 0, 100, 1, 7);
            // The grenade launcher departs most from the other rows. It has 1 and 6 in the sixth
            // and seventh arguments, 100 in the tenth, 50 in the eleventh and 15 in the
            // thirteenth.
            EntityCopyExtension.InsertWeapon(WeaponType.GrenadeLauncher,        "Grenade Launcher", "Grenade Launcher", PlayerRoleType.Engineer, true, 1, 6, ReloadWeaponModeType.UnusedBullets, false, 100, 50, 3, 15, 0, 3, false, 0, 100, 1, 7);
        }

        #region Сценарии

        #region Командная смерть ENG

        /// <summary>
        /// Командная смерть ENG
        /// </summary>
        private void InsertTeamBattleScenarioEn()
        {
            //  Сценарий
            String localizationCode = "en-US";
            // The id name is the same literal as in the Russian method. The two records it names
            // are told apart by LocalizationCode and their display texts, so both methods must
            // keep the same spelling.
            String idNameTeamDeathMatch = "TeamDeathMatch";
            String descriptionTeamDeathMatch = "Earn points for you team killing other teams' members. Team with maximum rating win";
            // The display name is passed to InsertScenario and assigned again to the copy at the
            // end, so a change made here reaches both records.
            String displayNameTeamDeathMatch = "TEAM DEATHMATCH";
            // This is a WPF pack URI into the application's resources, and both locale methods
            // point at the same image.
            String imageSourceTeamDeathMatch = "pack://application:,,,/Resources/Images/Scenario/TeamDeathMatch.png";
            // InsertScenario returns the core ScenarioData that the rest of the method works on.
            // It is the owner handed to every role Copy and the source of the system copy. This
            // call serves as the baseline for the other scenarios: TeamColor glow, 0 after the
            // sensor mode, false and false, then 2 and 30.
            ScenarioData coreTeamDeathMatch = EntityCopyExtension.InsertScenario(idNameTeamDeathMatch, descriptionTeamDeathMatch,
                displayNameTeamDeathMatch, imageSourceTeamDeathMatch, true,
                ScenarioType.Common, true, false,
                IRSensorModeType.Breakage, 0, DamageGlowColor.TeamColor,
                false, false, 2, 30,
                -2, 3, -2, 1, -1,
                localizationCode);
            //  Роли
            var roleList = BaseModel<PlayerRoleData>.GetList(Query.And(Query.EQ("IsSystem", true), Query.EQ("LocalizationCode", localizationCode)));
            //  Копируем
            foreach (var item in roleList)
            {
                // Copy receives the core scenario, so each en-US system role yields a role bound
                // to TeamDeathMatch. When no role matches, the loop body never runs and the
                // scenario gets no role copies.
                var role = item.Copy(coreTeamDeathMatch);
                // The query above selects only IsSystem roles, so the copy is marked false. A copy
                // that stayed true with the same locale would be picked up, and copied again, by
                // every later scenario method for en-US.
                role.IsSystem = false;
                //  Обновление
                BaseModel<PlayerRoleData>.Update(role);
            }
            //  Копируем ядро для копии системного сценария
            var copy = coreTeamDeathMatch.Copy();
            // The system copy is taken from the core after the role loop. Its flags are set on the
            // returned object so that Update on the last line receives them all at once.
            copy.IsSystem = true;
            copy.IsReadOnly = false;
            // DisplayName is reassigned to the text given to InsertScenario, so the copy shows
            // that name whatever Copy put into it.
            copy.DisplayName = displayNameTeamDeathMatch;
            BaseModel<ScenarioData>.Update(copy);
        }
        /// <summary>
        /// Командная смерть RU
        /// </summary>
        private void InsertTeamBattleScenarioRu()
        {
            //  Сценарий
            String localizationCode = "ru-Ru";
            // The ru-Ru literal on the previous line is spelled exactly as in the Russian
            // InsertRole calls. The role query compares LocalizationCode against this string, so
            // both places must keep the same spelling and case.
            String idNameTeamDeathMatch = "TeamDeathMatch";
            String descriptionTeamDeathMatch = "Зарабатывайте очки своей команде, устраняя участников других команд. Побеждает команда, набравшая больше всего очков";
            String displayNameTeamDeathMatch = "КОМАНДНАЯ БИТВА";
            String imageSourceTeamDeathMatch = "pack://application:,,,/Resources/Images/Scenario/TeamDeathMatch.png";
            // Every argument except the texts and the locale matches the English TeamDeathMatch
            // call. Keeping the two calls in step keeps the settings of both languages identical.
            ScenarioData coreTeamDeathMatch = EntityCopyExtension.InsertScenario(idNameTeamDeathMatch, descriptionTeamDeathMatch,
                displayNameTeamDeathMatch, imageSourceTeamDeathMatch, true,
                ScenarioType.Common, true, false,
                IRSensorModeType.Breakage, 0, DamageGlowColor.TeamColor,
                false, false, 2, 30,
                -2, 3, -2, 1, -1,
                localizationCode);
            //  Роли
            var roleList = BaseModel<PlayerRoleData>.GetList(Query.And(Query.EQ("IsSystem", true), Query.EQ("LocalizationCode", localizationCode)));
            //  Копируем
            foreach (var item in roleList)
            {
                // Only ru-Ru system roles reach this loop, so English roles are never copied onto
                // the Russian scenario.
                var role = item.Copy(coreTeamDeathMatch);
                // The copy is marked non-system for the same reason as in the English method:
                // otherwise the next Russian scenario's role query would return it.
                role.IsSystem = false;
                //  Обновление
                BaseModel<PlayerRoleData>.Update(role);
            }
            //  Копируем ядро для копии системного сценария
            var copy = coreTeamDeathMatch.Copy();
            // The copy follows the same pattern as the English method: system, editable, and named
            // with the Russian display text.
            copy.IsSystem = true;
            copy.IsReadOnly = false;
            copy.DisplayName = displayNameTeamDeathMatch;
            BaseModel<ScenarioData>.Update(copy);
        }
        #endregion

        #region  Захват контрольной точки
        /// <summary>
        /// Захват контрольной точки ENG
        /// </summary>
        private void InsertControlPointsCaptureScenarioEn()
        {
            //  Сценарий
            String localizationCode = "en-US";
            // PointCapture is the id name in both locale methods, so a rename must be made in
            // both.
            String idNamePointCapture = "PointCapture";
            String descriptionPointCapture = "Keep control of capture point as much as you can and earn a win to your team!";
            String displayNamePointCapture = "CONTROL POINTS CAPTURE";
            String imageSourcePointCapture = "pack://application:,,,/Resources/Images/Scenario/PointCapture.png";
            // This call differs from TeamDeathMatch only by DamageGlowColor.Red instead of
            // TeamColor. Every number and flag is the same.
            ScenarioData corePointCapture = EntityCopyExtension.InsertScenario(idNamePointCapture, descriptionPointCapture,
                displayNamePointCapture, imageSourcePointCapture, true,
                ScenarioType.Common, true, false,
                IRSensorModeType.Breakage, 0, DamageGlowColor.Red,
                false, false, 2, 30,
                -2, 3, -2, 1, -1,
                localizationCode);
            //  Роли
            var roleList = BaseModel<PlayerRoleData>.GetList(Query.And(Query.EQ("IsSystem", true), Query.EQ("LocalizationCode", localizationCode)));
            //  Копируем
            foreach (var item in roleList)
            {
                // Roles are queried afresh for this scenario instead of reusing an earlier list,
                // so each scenario gets its own set of role copies.
                var role = item.Copy(corePointCapture);
                role.IsSystem = false;
                //  Обновление
                BaseModel<PlayerRoleData>.Update(role);
            }
            //  Копируем ядро для копии системного сценария
            var copy = corePointCapture.Copy();
            copy.IsSystem = true;
            copy.IsReadOnly = false;
            // The value is reassigned from the local, so a change to the display name above
            // reaches both the core and this copy.
            copy.DisplayName = displayNamePointCapture;
            BaseModel<ScenarioData>.Update(copy);
        }
        /// <summary>
        /// Захват контрольной точки RU
        /// </summary>
        private void InsertControlPointsCaptureScenarioRu()
        {
            //  Сценарий
            String localizationCode = "ru-Ru";
            String idNamePointCapture = "PointCapture";
            String descriptionPointCapture = "Удерживайте контрольную точку как можно дольше и принесите победу своей команде!";
            String displayNamePointCapture = "ЗАХВАТ КОНТРОЛЬНОЙ ТОЧКИ";
            String imageSourcePointCapture = "pack://application:,,,/Resources/Images/Scenario/PointCapture.png";
            // This call mirrors the English PointCapture call, Red glow included; only the texts
            // and the locale differ.
            ScenarioData corePointCapture = EntityCopyExtension.InsertScenario(idNamePointCapture, descriptionPointCapture,
                displayNamePointCapture, imageSourcePointCapture, true,
                ScenarioType.Common, true, false,
                IRSensorModeType.Breakage, 0, DamageGlowColor.Red,
                false, false, 2, 30,
                -2, 3, -2, 1, -1,
                localizationCode);
            //  Роли
            var roleList = BaseModel<PlayerRoleData>.GetList(Query.And(Query.EQ("IsSystem", true), Query.EQ("LocalizationCode", localizationCode)));
            //  Копируем
            foreach (var item in roleList)
            {
                // The copies are bound to the Russian corePointCapture, so each language's
                // scenario keeps its own role records.
                var role = item.Copy(corePointCapture);
                role.IsSystem = false;
                //  Обновление
                BaseModel<PlayerRoleData>.Update(role);
            }
            //  Копируем ядро для копии системного сценария
            var copy = corePointCapture.Copy();
            copy.IsSystem = true;
            copy.IsReadOnly = false;
            // The Russian display text is set on the copy before Update, just as the English text
            // is in the English method.
            copy.DisplayName = displayNamePointCapture;
            BaseModel<ScenarioData>.Update(copy);
        }
        #endregion

        #region Королевская битва
        /// <summary>
        /// Королевская битва ENG
        /// </summary>
        private void InsertRoyalBattleScenarioEn()
        {
            //  Сценарий
            String localizationCode = "en-US";
            String idNameRoyalBattle = "RoyalBattle";
            String descriptionRoyalBattle = "";
            String displayNameRoyalBattle = "ROYAL BATTLE";
            String imageSourceRoyalBattle = "pack://application:,,,/Resources/Images/Scenario/RoyalBattle.png";
            // Against the TeamDeathMatch baseline, only the count after the two false flags
            // changes, to 3 instead of 2.
            ScenarioData coreRoyalBattle = EntityCopyExtension.InsertScenario(idNameRoyalBattle, descriptionRoyalBattle,
                displayNameRoyalBattle, imageSourceRoyalBattle, true,
                ScenarioType.Common, true, false,
                IRSensorModeType.Breakage, 0, DamageGlowColor.TeamColor,
                false, false, 3, 30,
                -2, 3, -2, 1, -1,
                localizationCode);
            //  Роли
            var roleList = BaseModel<PlayerRoleData>.GetList(Query.And(Query.EQ("IsSystem", true), Query.EQ("LocalizationCode", localizationCode)));
            //  Копируем
            foreach (var item in roleList)
            {
                // The same system roles were already copied for earlier scenarios. Because those
                // copies are non-system, they do not appear in this query, so each role is copied
                // once here.
                var role = item.Copy(coreRoyalBattle);
                role.IsSystem = false;
                //  Обновление
                BaseModel<PlayerRoleData>.Update(role);
            }
            //  Копируем ядро для копии системного сценария
            var copy = coreRoyalBattle.Copy();
            // The copy is the system, editable variant of RoyalBattle. This method never updates
            // the core returned by InsertScenario again.
            copy.IsSystem = true;
            copy.IsReadOnly = false;
            copy.DisplayName = displayNameRoyalBattle;
            BaseModel<ScenarioData>.Update(copy);
        }
        /// <summary>
        /// Королевская битва RU
        /// </summary>
        private void InsertRoyalBattleScenarioRu()
        {
            //  Сценарий
            String localizationCode = "ru-Ru";
            String idNameRoyalBattle = "RoyalBattle";
            String descriptionRoyalBattle = "";
            String displayNameRoyalBattle = "КОРОЛЕВСКАЯ БИТВА";
            String imageSourceRoyalBattle = "pack://application:,,,/Resources/Images/Scenario/RoyalBattle.png";
            // The numbers are the same as in the English RoyalBattle call, including 3 after the
            // two false flags.
            ScenarioData coreRoyalBattle = EntityCopyExtension.InsertScenario(idNameRoyalBattle, descriptionRoyalBattle,
                displayNameRoyalBattle, imageSourceRoyalBattle, true,
                ScenarioType.Common, true, false,
                IRSensorModeType.Breakage, 0, DamageGlowColor.TeamColor,
                false, false, 3, 30,
                -2, 3, -2, 1, -1,
                localizationCode);
            //  Роли
            var roleList = BaseModel<PlayerRoleData>.GetList(Query.And(Query.EQ("IsSystem", true), Query.EQ("LocalizationCode", localizationCode)));
            //  Копируем
            foreach (var item in roleList)
            {
                // Each ru-Ru system role is copied onto the Russian RoyalBattle core.
                var role = item.Copy(coreRoyalBattle);
                role.IsSystem = false;
                //  Обновление
                BaseModel<PlayerRoleData>.Update(role);
            }
            //  Копируем ядро для копии системного сценария
            var copy = coreRoyalBattle.Copy();
            copy.IsSystem = true;
            copy.IsReadOnly = false;
            // The copy carries the Russian display text.
            copy.DisplayName = displayNameRoyalBattle;
            BaseModel<ScenarioData>.Update(copy);
        }
        #endregion

        #region Война миров

        /// <summary>
        /// Война миров ENG
        /// </summary>
        private void InsertWarOfTheWorldsScenarioEn()
        {
            //  Сценарий
            String localizationCode = "en-US";
            String idNameWarOfTheWorlds = "WarOfTheWorlds";
            String descriptionWarOfTheWorlds = "";
            String displayNameWarOfTheWorlds = "WAR OF THE WORLDS";
            String imageSourceWarOfTheWorlds = "pack://application:,,,/Resources/Images/Scenario/WarOfTheWorlds.png";
            // This is the baseline call with 4 in the count slot after the two false flags. That
            // is the highest value any scenario here uses, and NightWatch also uses it.
            ScenarioData coreWarOfTheWorlds = EntityCopyExtension.InsertScenario(idNameWarOfTheWorlds, descriptionWarOfTheWorlds,
                displayNameWarOfTheWorlds, imageSourceWarOfTheWorlds, true,
                ScenarioType.Common, true, false,
                IRSensorModeType.Breakage, 0, DamageGlowColor.TeamColor,
                false, false, 4, 30,
                -2, 3, -2, 1, -1,
                localizationCode);
            //  Роли
            var roleList = BaseModel<PlayerRoleData>.GetList(Query.And(Query.EQ("IsSystem", true), Query.EQ("LocalizationCode", localizationCode)));
            //  Копируем
            foreach (var item in roleList)
            {
                // The role copies are bound to coreWarOfTheWorlds, not to the system copy made
                // below.
                var role = item.Copy(coreWarOfTheWorlds);
                role.IsSystem = false;
                //  Обновление
                BaseModel<PlayerRoleData>.Update(role);
            }
            //  Копируем ядро для копии системного сценария
            var copy = coreWarOfTheWorlds.Copy();
            // Like the other scenario methods, this one ends with an editable system copy next to
            // the core.
            copy.IsSystem = true;
            copy.IsReadOnly = false;
            copy.DisplayName = displayNameWarOfTheWorlds;
            BaseModel<ScenarioData>.Update(copy);
        }
        /// <summary>
        /// Война миров RU
        /// </summary>
        private void InsertWarOfTheWorldsScenarioRu()
        {
            //  Сценарий
            String localizationCode = "ru-Ru";
            String idNameWarOfTheWorlds = "WarOfTheWorlds";
            String descriptionWarOfTheWorlds = "";
            String displayNameWarOfTheWorlds = "ВОЙНА МИРОВ";
            String imageSourceWarOfTheWorlds = "pack://application:,,,/Resources/Images/Scenario/WarOfTheWorlds.png";
            // The arguments match the English WarOfTheWorlds call, including the count of 4.
            ScenarioData coreWarOfTheWorlds = EntityCopyExtension.InsertScenario(idNameWarOfTheWorlds, descriptionWarOfTheWorlds,
                displayNameWarOfTheWorlds, imageSourceWarOfTheWorlds, true,
                ScenarioType.Common, true, false,
                IRSensorModeType.Breakage, 0, DamageGlowColor.TeamColor,
                false, false, 4, 30,
                -2, 3, -2, 1, -1,
                localizationCode);
            //  Роли
            var roleList = BaseModel<PlayerRoleData>.GetList(Query.And(Query.EQ("IsSystem", true), Query.EQ("LocalizationCode", localizationCode)));
            //  Копируем
            foreach (var item in roleList)
            {
                // Only roles whose LocalizationCode is ru-Ru are copied here.
                var role = item.Copy(coreWarOfTheWorlds);
                role.IsSystem = false;
                //  Обновление
                BaseModel<PlayerRoleData>.Update(role);
            }
            //  Копируем ядро для копии системного сценария
            var copy = coreWarOfTheWorlds.Copy();
            copy.IsSystem = true;
            copy.IsReadOnly = false;
            // The Russian display text is written onto the copy before Update.
            copy.DisplayName = displayNameWarOfTheWorlds;
            BaseModel<ScenarioData>.Update(copy);
        }
        #endregion

        #region Последний герой
        /// <summary>
        /// Последний герой ENG
        /// </summary>
        private void InsertLastHeroScenarioEn()
        {
            //  Сценарий
            String localizationCode = "en-US";
            String idNameLastHero = "LastHero";
            String descriptionLastHero = "";
            String displayNameLastHero = "LAST HERO";
            String imageSourceLastHero = "pack://application:,,,/Resources/Images/Scenario/LastHero.png";
            // Two changes against the baseline: the third boolean, right after ScenarioType.Common
            // and true, is true, and the count after the two false flags is 1. HungerGames is the
            // only other scenario with both.
            ScenarioData coreLastHero = EntityCopyExtension.InsertScenario(idNameLastHero, descriptionLastHero,
                displayNameLastHero, imageSourceLastHero, true,
                ScenarioType.Common, true, true,
                IRSensorModeType.Breakage, 0, DamageGlowColor.TeamColor,
                false, false, 1, 30,
                -2, 3, -2, 1, -1,
                localizationCode);
            //  Роли
            var roleList = BaseModel<PlayerRoleData>.GetList(Query.And(Query.EQ("IsSystem", true), Query.EQ("LocalizationCode", localizationCode)));
            //  Копируем
            foreach (var item in roleList)
            {
                // Each en-US system role gets its own copy bound to coreLastHero.
                var role = item.Copy(coreLastHero);
                role.IsSystem = false;
                //  Обновление
                BaseModel<PlayerRoleData>.Update(role);
            }
            //  Копируем ядро для копии системного сценария
            var copy = coreLastHero.Copy();
            // The system copy is made after the roles are copied, as in every scenario method.
            copy.IsSystem = true;
            copy.IsReadOnly = false;
            copy.DisplayName = displayNameLastHero;
            BaseModel<ScenarioData>.Update(copy);
        }
        /// <summary>
        /// Последний герой RU
        /// </summary>
        private void InsertLastHeroScenarioRu()
        {
            //  Сценарий
            String localizationCode = "ru-Ru";
            String idNameLastHero = "LastHero";
            String descriptionLastHero = "";
            String displayNameLastHero = "ПОСЛЕДНИЙ ГЕРОЙ";
            String imageSourceLastHero = "pack://application:,,,/Resources/Images/Scenario/LastHero.png";
            // This call matches the English LastHero call, with the third boolean true and a count
            // of 1.
            ScenarioData coreLastHero = EntityCopyExtension.InsertScenario(idNameLastHero, descriptionLastHero,
                displayNameLastHero, imageSourceLastHero, true,
                ScenarioType.Common, true, true,
                IRSensorModeType.Breakage, 0, DamageGlowColor.TeamColor,
                false, false, 1, 30,
                -2, 3, -2, 1, -1,
                localizationCode);
            //  Роли
            var roleList = BaseModel<PlayerRoleData>.GetList(Query.And(Query.EQ("IsSystem", true), Query.EQ("LocalizationCode", localizationCode)));
            //  Копируем
            foreach (var item in roleList)
            {
                // The Russian roles are copied onto the Russian core only.
                var role = item.Copy(coreLastHero);
                role.IsSystem = false;
                //  Обновление
                BaseModel<PlayerRoleData>.Update(role);
            }
            //  Копируем ядро для копии системного сценария
            var copy = coreLastHero.Copy();
            copy.IsSystem = true;
            copy.IsReadOnly = false;
            // The copy takes the Russian display name.
            copy.DisplayName = displayNameLastHero;
            BaseModel<ScenarioData>.Update(copy);
        }
        #endregion

        #region Вампиры против зомби
        /// <summary>
        /// Вампиры против зомби ENG
        /// </summary>
        private void InsertVampiresZombiesScenarioEn()
        {
            //  Сценарий
            String localizationCode = "en-US";
            String idNameVampiresZombies = "VampiresZombies";
            String descriptionVampiresZombies = "";
            String displayNameVampiresZombies = "VAMPIRES VS. ZOMBIES";
            // The file name is VampiresZombie.png rather than the id name, so the two have to be
            // changed separately.
            String imageSourceVampiresZombies = "pack://application:,,,/Resources/Images/Scenario/VampiresZombie.png";
            // This call differs from TeamDeathMatch only in the second boolean before the count,
            // which is true instead of false. The count stays 2.
            ScenarioData coreVampiresZombies = EntityCopyExtension.InsertScenario(idNameVampiresZombies, descriptionVampiresZombies,
                displayNameVampiresZombies, imageSourceVampiresZombies, true,
                ScenarioType.Common, true, false,
                IRSensorModeType.Breakage, 0, DamageGlowColor.TeamColor,
                false, true, 2, 30,
                -2, 3, -2, 1, -1,
                localizationCode);
            //  Роли
            var roleList = BaseModel<PlayerRoleData>.GetList(Query.And(Query.EQ("IsSystem", true), Query.EQ("LocalizationCode", localizationCode)));
            //  Копируем
            foreach (var item in roleList)
            {
                // The role copies are bound to coreVampiresZombies and marked non-system on the
                // next line.
                var role = item.Copy(coreVampiresZombies);
                role.IsSystem = false;
                //  Обновление
                BaseModel<PlayerRoleData>.Update(role);
            }
            //  Копируем ядро для копии системного сценария
            var copy = coreVampiresZombies.Copy();
            copy.IsSystem = true;
            copy.IsReadOnly = false;
            // The English display name is restored on the copy before Update.
            copy.DisplayName = displayNameVampiresZombies;
            BaseModel<ScenarioData>.Update(copy);
        }
        /// <summary>
        /// Вампиры против зомби RU
        /// </summary>
        private void InsertVampiresZombiesScenarioRu()
        {
            //  Сценарий
            String localizationCode = "ru-Ru";
            String idNameVampiresZombies = "VampiresZombies";
            String descriptionVampiresZombies = "";
            String displayNameVampiresZombies = "ВАМПИРЫ ПРОТИВ ЗОМБИ";
            String imageSourceVampiresZombies = "pack://application:,,,/Resources/Images/Scenario/VampiresZombie.png";
            // The arguments match the English VampiresZombies call, including true as the second
            // boolean before the count.
            ScenarioData coreVampiresZombies = EntityCopyExtension.InsertScenario(idNameVampiresZombies, descriptionVampiresZombies,
                displayNameVampiresZombies, imageSourceVampiresZombies, true,
                ScenarioType.Common, true, false,
                IRSensorModeType.Breakage, 0, DamageGlowColor.TeamColor,
                false, true, 2, 30,
                -2, 3, -2, 1, -1,
                localizationCode);
            //  Роли
            var roleList = BaseModel<PlayerRoleData>.GetList(Query.And(Query.EQ("IsSystem", true), Query.EQ("LocalizationCode", localizationCode)));
            //  Копируем
            foreach (var item in roleList)
            {
                // Only ru-Ru system roles are copied onto this core.
                var role = item.Copy(coreVampiresZombies);
                role.IsSystem = false;
                //  Обновление
                BaseModel<PlayerRoleData>.Update(role);
            }
            //  Копируем ядро для копии системного сценария
            var copy = coreVampiresZombies.Copy();
            copy.IsSystem = true;
            copy.IsReadOnly = false;
            // The copy keeps the Russian display text.
            copy.DisplayName = displayNameVampiresZombies;
            BaseModel<ScenarioData>.Update(copy);
        }
        #endregion

        #region Ночной дозор
        /// <summary>
        /// Ночной дозор ENG
        /// </summary>
        private void InsertNightWatchScenarioEn()
        {
            //  Сценарий
            String localizationCode = "en-US";
            String idNameNightWatch = "NightWatch";
            String descriptionNightWatch = "";
            String displayNameNightWatch = "THE NIGHT WATCH";
            String imageSourceNightWatch = "pack://application:,,,/Resources/Images/Scenario/NightWatch.png";
            // Two changes against the baseline: 80 instead of 0 right after
            // IRSensorModeType.Breakage, and true as the second boolean before the count. The
            // count itself is 4.
            ScenarioData coreNightWatch = EntityCopyExtension.InsertScenario(idNameNightWatch, descriptionNightWatch,
                displayNameNightWatch, imageSourceNightWatch, true,
                ScenarioType.Common, true, false,
                IRSensorModeType.Breakage, 80, DamageGlowColor.TeamColor,
                false, true, 4, 30,
                -2, 3, -2, 1, -1,
                localizationCode);
            //  Роли
            var roleList = BaseModel<PlayerRoleData>.GetList(Query.And(Query.EQ("IsSystem", true), Query.EQ("LocalizationCode", localizationCode)));
            //  Копируем
            foreach (var item in roleList)
            {
                // Each en-US system role gets a copy bound to coreNightWatch.
                var role = item.Copy(coreNightWatch);
                role.IsSystem = false;
                //  Обновление
                BaseModel<PlayerRoleData>.Update(role);
            }
            //  Копируем ядро для копии системного сценария
            var copy = coreNightWatch.Copy();
            // The core is copied into an editable system variant, as in the other scenario
            // methods.
            copy.IsSystem = true;
            copy.IsReadOnly = false;
            copy.DisplayName = displayNameNightWatch;
            BaseModel<ScenarioData>.Update(copy);
        }
        /// <summary>
        /// Ночной дозор RU
        /// </summary>
        private void InsertNightWatchScenarioRu()
        {
            //  Сценарий
            String localizationCode = "ru-Ru";
            String idNameNightWatch = "NightWatch";
            String descriptionNightWatch = "";
            String displayNameNightWatch = "НОЧНОЙ ДОЗОР";
            String imageSourceNightWatch = "pack://application:,,,/Resources/Images/Scenario/NightWatch.png";
            // This call matches the English NightWatch call: 80 after the sensor mode, the second
            // boolean true and a count of 4.
            ScenarioData coreNightWatch = EntityCopyExtension.InsertScenario(idNameNightWatch, descriptionNightWatch,
                displayNameNightWatch, imageSourceNightWatch, true,
                ScenarioType.Common, true, false,
                IRSensorModeType.Breakage, 80, DamageGlowColor.TeamColor,
                false, true, 4, 30,
                -2, 3, -2, 1, -1,
                localizationCode);
            //  Роли
            var roleList = BaseModel<PlayerRoleData>.GetList(Query.And(Query.EQ("IsSystem", true), Query.EQ("LocalizationCode", localizationCode)));
            //  Копируем
            foreach (var item in roleList)
            {
                // The Russian roles are copied onto the Russian NightWatch core.
                var role = item.Copy(coreNightWatch);
                role.IsSystem = false;
                //  Обновление
                BaseModel<PlayerRoleData>.Update(role);
            }
            //  Копируем ядро для копии системного сценария
            var copy = coreNightWatch.Copy();
            copy.IsSystem = true;
            copy.IsReadOnly = false;
            // The Russian display name is assigned to the copy.
            copy.DisplayName = displayNameNightWatch;
            BaseModel<ScenarioData>.Update(copy);
        }
        #endregion

        #region Вампиры против оборотней
        /// <summary>
        /// Вампиры против оборотней ENG
        /// </summary>
        private void InsertVampiresWerewolvesScenarioEn()
        {
            //  Сценарий
            String localizationCode = "en-US";
            String idNameVampiresWerewolves = "VampiresWerewolves";
            String descriptionVampiresWerewolves = "";
            String displayNameVampiresWerewolves = "VAMPIRES VS. WEREWOLVES";
            String imageSourceVampiresWerewolves = "pack://application:,,,/Resources/Images/Scenario/VampiresWerewolves.png";
            // The arguments are the same as in the NightWatch call except the count, which is 2
            // instead of 4.
            ScenarioData coreVampiresWerewolves = EntityCopyExtension.InsertScenario(idNameVampiresWerewolves, descriptionVampiresWerewolves,
                displayNameVampiresWerewolves, imageSourceVampiresWerewolves, true,
                ScenarioType.Common, true, false,
                IRSensorModeType.Breakage, 80, DamageGlowColor.TeamColor,
                false, true, 2, 30,
                -2, 3, -2, 1, -1,
                localizationCode);
            //  Роли
            var roleList = BaseModel<PlayerRoleData>.GetList(Query.And(Query.EQ("IsSystem", true), Query.EQ("LocalizationCode", localizationCode)));
            //  Копируем
            foreach (var item in roleList)
            {
                // The role copies are bound to coreVampiresWerewolves.
                var role = item.Copy(coreVampiresWerewolves);
                role.IsSystem = false;
                //  Обновление
                BaseModel<PlayerRoleData>.Update(role);
            }
            //  Копируем ядро для копии системного сценария
            var copy = coreVampiresWerewolves.Copy();
            // The system copy gets the same flag settings as in every other scenario method.
            copy.IsSystem = true;
            copy.IsReadOnly = false;
            copy.DisplayName = displayNameVampiresWerewolves;
            BaseModel<ScenarioData>.Update(copy);
        }
        /// <summary>
        /// Вампиры против оборотней RU
        /// </summary>
        private void InsertVampiresWerewolvesScenarioRu()
        {
            //  Сценарий
            String localizationCode = "ru-Ru";
            String idNameVampiresWerewolves = "VampiresWerewolves";
            String descriptionVampiresWerewolves = "";
            String displayNameVampiresWerewolves = "ВАМПИРЫ ПРОТИВ ОБОРОТНЕЙ";
            String imageSourceVampiresWerewolves = "pack://application:,,,/Resources/Images/Scenario/VampiresWerewolves.png";
            // This call matches the English VampiresWerewolves call, with 80, the second boolean
            // true and a count of 2.
            ScenarioData coreVampiresWerewolves = EntityCopyExtension.InsertScenario(idNameVampiresWerewolves, descriptionVampiresWerewolves,
                displayNameVampiresWerewolves, imageSourceVampiresWerewolves, true,
                ScenarioType.Common, true, false,
                IRSensorModeType.Breakage, 80, DamageGlowColor.TeamColor,
                false, true, 2, 30,
                -2, 3, -2, 1, -1,
                localizationCode);
            //  Роли
            var roleList = BaseModel<PlayerRoleData>.GetList(Query.And(Query.EQ("IsSystem", true), Query.EQ("LocalizationCode", localizationCode)));
            //  Копируем
            foreach (var item in roleList)
            {
                // Only ru-Ru system roles are copied.
                var role = item.Copy(coreVampiresWerewolves);
                role.IsSystem = false;
                //  Обновление
                BaseModel<PlayerRoleData>.Update(role);
            }
            //  Копируем ядро для копии системного сценария
            var copy = coreVampiresWerewolves.Copy();
            copy.IsSystem = true;
            copy.IsReadOnly = false;
            // The copy carries the Russian display text.
            copy.DisplayName = displayNameVampiresWerewolves;
            BaseModel<ScenarioData>.Update(copy);
        }
        #endregion

        #region Противостояние спортивный режим
        /// <summary>
        /// Противостояние спортивный режим ENG
        /// </summary>
        private void InsertStandoffScenarioEn()
        {
            //  Сценарий
            String localizationCode = "en-US";
            // The id name StandoffSport differs from both the method name and the Standoff.png
            // image, so anything that matches this scenario by id name needs StandoffSport.
            String idNameStandoffSport = "StandoffSport";
            String descriptionStandoffSport = "";
            String displayNameStandoffSport = "STANDOFF - SPORTS MODE";
            String imageSourceStandoffSport = "pack://application:,,,/Resources/Images/Scenario/Standoff.png";
            // This is the only scenario with IRSensorModeType.Wound. It also uses 80 after the
            // sensor mode and the Red glow, which otherwise only PointCapture uses. Both booleans
            // before the count are false, and the count is 2.
            ScenarioData coreStandoffSport = EntityCopyExtension.InsertScenario(idNameStandoffSport, descriptionStandoffSport,
                displayNameStandoffSport, imageSourceStandoffSport, true,
                ScenarioType.Common, true, false,
                IRSensorModeType.Wound, 80, DamageGlowColor.Red,
                false, false, 2, 30,
                -2, 3, -2, 1, -1,
                localizationCode);
            //  Роли
            var roleList = BaseModel<PlayerRoleData>.GetList(Query.And(Query.EQ("IsSystem", true), Query.EQ("LocalizationCode", localizationCode)));
            //  Копируем
            foreach (var item in roleList)
            {
                // The role copies are bound to coreStandoffSport.
                var role = item.Copy(coreStandoffSport);
                role.IsSystem = false;
                //  Обновление
                BaseModel<PlayerRoleData>.Update(role);
            }
            //  Копируем ядро для копии системного сценария
            var copy = coreStandoffSport.Copy();
            // The copy is flagged as an editable system scenario.
            copy.IsSystem = true;
            copy.IsReadOnly = false;
            copy.DisplayName = displayNameStandoffSport;
            BaseModel<ScenarioData>.Update(copy);
        }
        /// <summary>
        /// Противостояние спортивный режим RU
        /// </summary>
        private void InsertStandoffScenarioRu()
        {
            //  Сценарий
            String localizationCode = "ru-Ru";
            String idNameStandoffSport = "StandoffSport";
            String descriptionStandoffSport = "";
            String displayNameStandoffSport = "ПРОТИВОСТОЯНИЕ. СПОРТИВНЫЙ РЕЖИМ";
            String imageSourceStandoffSport = "pack://application:,,,/Resources/Images/Scenario/Standoff.png";
            // This call matches the English Standoff call: Wound sensor mode, 80, Red glow and a
            // count of 2.
            ScenarioData coreStandoffSport = EntityCopyExtension.InsertScenario(idNameStandoffSport, descriptionStandoffSport,
                displayNameStandoffSport, imageSourceStandoffSport, true,
                ScenarioType.Common, true, false,
                IRSensorModeType.Wound, 80, DamageGlowColor.Red,
                false, false, 2, 30,
                -2, 3, -2, 1, -1,
                localizationCode);
            //  Роли
            var roleList = BaseModel<PlayerRoleData>.GetList(Query.And(Query.EQ("IsSystem", true), Query.EQ("LocalizationCode", localizationCode)));
            //  Копируем
            foreach (var item in roleList)
            {
                // The Russian roles are copied onto the Russian core only.
                var role = item.Copy(coreStandoffSport);
                role.IsSystem = false;
                //  Обновление
                BaseModel<PlayerRoleData>.Update(role);
            }
            //  Копируем ядро для копии системного сценария
            var copy = coreStandoffSport.Copy();
            copy.IsSystem = true;
            copy.IsReadOnly = false;
            // The Russian display name is assigned to the copy before Update.
            copy.DisplayName = displayNameStandoffSport;
            BaseModel<ScenarioData>.Update(copy);
        }
        #endregion

        #region Голодные игры
        /// <summary>
        /// Голодные игры ENG
        /// </summary>
        private void InsertHungerGamesScenarioEn()
        {
            //  Сценарий
            String localizationCode = "en-US";
            String idNameHungerGames = "HungerGames";
            String descriptionHungerGames = "";
            String displayNameHungerGames = "HUNGER GAMES";
            String imageSourceHungerGames = "pack://application:,,,/Resources/Images/Scenario/Standoff.png";
            // This call matches LastHero except for 80 instead of 0 after
            // IRSensorModeType.Breakage. The third boolean is true and the count is 1.
            ScenarioData coreHungerGames = EntityCopyExtension.InsertScenario(idNameHungerGames, descriptionHungerGames,
                displayNameHungerGames, imageSourceHungerGames, true,
                ScenarioType.Common, true, true,
                IRSensorModeType.Breakage, 80, DamageGlowColor.TeamColor,
                false, false, 1, 30,
                -2, 3, -2, 1, -1,
                localizationCode);
            //  Роли
            var roleList = BaseModel<PlayerRoleData>.GetList(Query.And(Query.EQ("IsSystem", true), Query.EQ("LocalizationCode", localizationCode)));
            //  Копируем
            foreach (var item in roleList)
            {
                // Each en-US system role gets a copy bound to coreHungerGames.
                var role = item.Copy(coreHungerGames);
                role.IsSystem = false;
                //  Обновление
                BaseModel<PlayerRoleData>.Update(role);
            }
            //  Копируем ядро для копии системного сценария
            var copy = coreHungerGames.Copy();
            copy.IsSystem = true;
            copy.IsReadOnly = false;
            // The copy takes the English display name, just as in the other methods.
            copy.DisplayName = displayNameHungerGames;
            BaseModel<ScenarioData>.Update(copy);
        }
        /// <summary>
        /// Голодные игры RU
        /// </summary>
        private void InsertHungerGamesScenarioRu()
        {
            //  Сценарий
            String localizationCode = "ru-Ru";
            String idNameHungerGames = "HungerGames";
            String descriptionHungerGames = "";
            String displayNameHungerGames = "ГОЛОДНЫЕ ИГРЫ";
            String imageSourceHungerGames = "pack://application:,,,/Resources/Images/Scenario/Standoff.png";
            // The arguments match the English HungerGames call: third boolean true, 80 after the
            // sensor mode and a count of 1.
            ScenarioData coreHungerGames = EntityCopyExtension.InsertScenario(idNameHungerGames, descriptionHungerGames,
                displayNameHungerGames, imageSourceHungerGames, true,
                ScenarioType.Common, true, true,
                IRSensorModeType.Breakage, 80, DamageGlowColor.TeamColor,
                false, false, 1, 30,
                -2, 3, -2, 1, -1,
                localizationCode);
            //  Роли
            var roleList = BaseModel<PlayerRoleData>.GetList(Query.And(Query.EQ("IsSystem", true), Query.EQ("LocalizationCode", localizationCode)));
            //  Копируем
            foreach (var item in roleList)
            {
                // Only ru-Ru system roles reach this loop, so this last scenario gets Russian role
                // copies only.
                var role = item.Copy(coreHungerGames);
                role.IsSystem = false;
                //  Обновление
                BaseModel<PlayerRoleData>.Update(role);
            }
            //  Копируем ядро для копии системного сценария
            var copy = coreHungerGames.Copy();
            copy.IsSystem = true;
            copy.IsReadOnly = false;
            // The copy keeps the Russian display text. This is the final write of the migration,
            // as ApplyInner calls this method last.
            copy.DisplayName = displayNameHungerGames;
            BaseModel<ScenarioData>.Update(copy);
        }
        #endregion

        #endregion
    }
}
