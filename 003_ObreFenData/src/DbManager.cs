/*
 * Owns the single LiteDB database file and runs schema migrations against it. The lazily created
 * singleton opens the file under the data directory in its constructor, and BaseModel and the
 * migrations reach the database through Instance. ApplyMigrations finds the concrete MigrationBase
 * subclasses by reflection and orders them by declared version. It then applies them in sequence
 * from the stored schema version, each success advancing the version the next one must match. The
 * class also exposes one LiteDbTable per entity type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObreFen.Common;
using LiteDB;
using ObreFen.Data.Database.Enities;
using ObreFen.Data.Database.LiteDb;

namespace ObreFen.Data
{
    public class DbManager
    {
        private const string DatabaseFileName = "obrefen.db";
        /// <summary>
        /// Computed once when the type is first used, so the data directory is read a single time.
        /// </summary>
        private static readonly string _databaseFileAbsolutePath = System.IO.Path.Combine(PathManager.ObrefenDataDirectory, DatabaseFileName);

        private static DbManager _instance;
        /// <summary>
        /// Each read takes the lock, so concurrent first calls create only one instance; later
        /// reads still acquire the lock.
        /// </summary>
        public static DbManager Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new DbManager();
                    }

                    return _instance;
                }
            }
        }
        /// <summary>
        /// Static initializers run before any static member is used, so _lock exists before
        /// Instance first locks on it.
        /// </summary>
        static object _lock = new object();

        public LiteDatabase Database
        {
            get;
        }

        /// <summary>
        /// These property initializers run before the constructor body, i.e. before Database is
        /// assigned.
        /// </summary>
        public LiteDbTable<UserRoleData> UserRoleDatas { get; } = new LiteDbTable<UserRoleData>();
        public LiteDbTable<UserData> UserDatas { get; } = new LiteDbTable<UserData>();
        public LiteDbTable<PlayerData> PlayerDatas { get; } = new LiteDbTable<PlayerData>();
        public LiteDbTable<PlayerRoleData> PlayerRoleDatas { get; } = new LiteDbTable<PlayerRoleData>();
        public LiteDbTable<PlayerRoleParameterData> PlayerRoleParameterDatas { get; } = new LiteDbTable<PlayerRoleParameterData>();
        public LiteDbTable<PlayerRoleLocalizationData> PlayerRoleLocalizationDatas { get; } = new LiteDbTable<PlayerRoleLocalizationData>();
        public LiteDbTable<ScenarioData> ScenarioDatas { get; } = new LiteDbTable<ScenarioData>();
        public LiteDbTable<ScenarioParameterData> ScenarioParameterDatas { get; } = new LiteDbTable<ScenarioParameterData>();
        public LiteDbTable<ScenarioLocalizationData> ScenarioLocalizationDatas { get; } = new LiteDbTable<ScenarioLocalizationData>();
        public LiteDbTable<WeaponData> WeaponDatas { get; } = new LiteDbTable<WeaponData>();
        public LiteDbTable<WeaponParameterData> WeaponParameterDatas { get; } = new LiteDbTable<WeaponParameterData>();
        public LiteDbTable<GameSessionStatisticData> GameSessionStatistics { get; } = new LiteDbTable<GameSessionStatisticData>();
        public LiteDbTable<GameStatisticData> GameStatistics { get; } = new LiteDbTable<GameStatisticData>();
        public LiteDbTable<TeamStatisticData> TeamStatistics { get; } = new LiteDbTable<TeamStatisticData>();
        public LiteDbTable<DeviceGameStatisticData> DeviceGameStatisticDatas { get; } = new LiteDbTable<DeviceGameStatisticData>();
        public LiteDbTable<DeviceGameStatisticKillsStatsData> DeviceGameStatisticKillsStatsDatas { get; } = new LiteDbTable<DeviceGameStatisticKillsStatsData>();
        public LiteDbTable<FiscalStatisticData> FiscalStatisticDatas { get; } = new LiteDbTable<FiscalStatisticData>();
        public LiteDbTable<TournamentData> TournamentDatas { get; } = new LiteDbTable<TournamentData>();
        public LiteDbTable<TeamData> TeamDatas { get; } = new LiteDbTable<TeamData>();
        public LiteDbTable<CategoryData> CategoryDatas { get; } = new LiteDbTable<CategoryData>();
        public LiteDbTable<TeamCardData> TeamCardDatas { get; } = new LiteDbTable<TeamCardData>();
        public LiteDbTable<TeamCardPlayerData> TeamCardPlayerDatas { get; } = new LiteDbTable<TeamCardPlayerData>();
        public LiteDbTable<SoundSettingsGeneralData> SoundSettingsGeneralDatas { get; } = new LiteDbTable<SoundSettingsGeneralData>();
        public LiteDbTable<SoundsEnvironmentData> SoundsEnvironmentDatas { get; } = new LiteDbTable<SoundsEnvironmentData>();

        public DbManager()
        {
            Database = new LiteDatabase(_databaseFileAbsolutePath);
        }

        public IResult ApplyMigrations(FileLog log)
        {
            log.Info($"Applying Migrations, current UserVersion {Database.UserVersion}");

            try
            {
                // The first SchemaVersion record, if any, gives the starting version; First
                // returns null on an empty collection and ?. turns that into a null version.
                int? currentVersion = BaseModel<SchemaVersion>.First(x => true)?.CurrentVersion;

                if (currentVersion == null)
                {
                    currentVersion = Database.UserVersion;
                }


                // applying all migrations in typed order
                var migrations = GetMigrations().OrderBy(x => x.UserVersion);
                // Migrations match by equality with the running version, not by range: with
                // version 2 and migrations 1, 2, 3, migration 1 is skipped, 2 moves the version to
                // 3 and 3 moves it to 4. A missing number stops the chain, and a migration without
                // the attribute has a null version, sorts first and never matches.
                foreach (var migration in migrations)
                {
                    // skip non-related migrations
                    if (migration.UserVersion == currentVersion)
                    {
                        // Apply runs in its own transaction and returns the next version, its
                        // UserVersion plus one.
                        var result = migration.Apply(currentVersion.Value);
                        if (!result.Ok)
                        {
                            string errorString = $"Unable to apply required database changes: {result.Message}";
                            log.Info(errorString);
                            // The first failure ends the loop; migrations applied before it stay
                            // committed.
                            return Result.GenerateFail(errorString);
                        }

                        // incrementing current version
                        currentVersion = result.CurrentVersion;

                        log.Info($"Migration {migration.GetType().Name} applied, UserVersion {Database.UserVersion}");
                    }
                }

                return Result.GenerateSuccess();
            }
            catch (Exception ex)
            {
                // Exceptions from reading the version or creating migrations are logged and
                // returned as a failed result instead of propagating.
                string errorString = $"Unable to apply required database changes: {ex.Message}";
                log.Info(errorString);
                return Result.GenerateFail(errorString);
            }
        }

        /// <summary>
        /// Scans only the assembly that defines MigrationBase; each concrete subclass, direct or
        /// indirect, is created through its public parameterless constructor, which also reads its
        /// version attribute.
        /// </summary>
        IEnumerable<MigrationBase> GetMigrations()
        {
            List<MigrationBase> result = new List<MigrationBase>();

            var types = (from myType in Assembly.GetAssembly(typeof(MigrationBase)).GetTypes()
                where myType.IsClass &&
                      (myType.IsSubclassOf(typeof(MigrationBase)) && (!myType.IsAbstract))
                select myType);
            foreach (var type in types)
            {
                result.Add((MigrationBase)Activator.CreateInstance(type));
            }

            return result;
        }
    }
}
