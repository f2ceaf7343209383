/*
 * Provides the pieces each schema migration is built from. A result type carries the version
 * reached, an attribute tags a migration class with the version it starts from, and an abstract
 * base applies one migration. Apply checks that the database is at the tagged version. It then
 * runs the subclass's ApplyInner and the version bookkeeping in one transaction, so a failure in
 * either rolls both back. DbManager.ApplyMigrations creates the instances and feeds each result's
 * version to the next migration.
 */
using ObreFen.Data.Database.Enities;
using LiteDB;
using System;

namespace ObreFen.Data
{
    #region MigrationsResults
    public class MigrationResult : ObreFen.Common.IResult
    {
        /// <summary>
        /// On success the version reached, on failure the version the database stayed at.
        /// </summary>
        public int CurrentVersion { get; }
        public bool Ok { get; }
        public string Message { get; }

        private MigrationResult(bool ok, int version, string message)
        {
            Ok = ok;
            CurrentVersion = version;
            Message = message;
        }

        public static MigrationResult GenerateSuccess(int version)
        {
            return new MigrationResult(true, version, "");
        }

        public static MigrationResult GenerateFail(int version, string message)
        {
            return new MigrationResult(false, version, message);
        }
    }
    #endregion

    #region Migration base classes
    /// <summary>
    /// Use this Attribute on ObreFen.Data.MigrationBase children to define sequence of migrations and to prevent duplication
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = true, AllowMultiple = false)]
    public class MigrationVersionAttribute : Attribute
    {
        /// <summary>
        /// The version a database must be at for this migration to run; applying it moves the
        /// database to this value plus one.
        /// </summary>
        public UInt16 UserVersion { get; private set; }

        public MigrationVersionAttribute(UInt16 userVersion)
        {
            UserVersion = userVersion;
        }
    }

    /// <summary>
    /// Use this class to create new migrations. 
    /// If you need to change DB schema, please do it via class inheriting this, to avoid problems with incompatible versions
    /// </summary>
    public abstract class MigrationBase
    {
        /// <summary>
        /// Current database instance
        /// </summary>
        protected readonly LiteDatabase _db;

        public UInt16? UserVersion { get; private set; }
        /// <summary>
        /// False when the class carries no MigrationVersionAttribute; such a migration fails every
        /// Apply because the version check compares against null.
        /// </summary>
        public bool IsValid => UserVersion != null;

        public MigrationBase()
        {
            // Reads the database through the singleton, so constructing a migration also creates
            // DbManager if it does not exist yet.
            _db = DbManager.Instance.Database;
            FillUserVersion();
        }

        private void FillUserVersion()
        {
            // This overload also searches base classes, so a subclass without its own attribute
            // takes its parent's version.
            var versionAttr = (MigrationVersionAttribute)Attribute.GetCustomAttribute(GetType(), typeof(MigrationVersionAttribute));

            if (versionAttr != null)
            {
                UserVersion = versionAttr.UserVersion;
            }
        }

        public MigrationResult Apply(int currentVersion)
        {
            if (currentVersion != UserVersion)
            {
                return MigrationResult.GenerateFail(currentVersion, $"Migration version {UserVersion} is not compatible with current database version {currentVersion}");
            }

            try
            {
                // The BaseModel writes inside UpdateVersion find this transaction open and leave
                // the commit to the Commit below, so the schema changes and the new version are
                // stored together.
                _db.BeginTrans();

                ApplyInner();

                int newVersion = UpdateVersion();

                _db.Commit();

                return MigrationResult.GenerateSuccess(newVersion);
            }
            catch (Exception e)
            {
                _db.Rollback();
                return MigrationResult.GenerateFail(currentVersion, e.Message);
            }
        }

        private int UpdateVersion()
        {
            // For example, a migration tagged 3 records version 4.
            int expectedVersion = UserVersion.Value + 1;
            
            var schemaVersion = BaseModel<SchemaVersion>.First(x => true);

            // A database without a version record gets one inserted first, so the Update below has
            // an id to match.
            if (schemaVersion == null)
            {
                schemaVersion = new SchemaVersion();
                BaseModel<SchemaVersion>.Insert(schemaVersion);
            }
            schemaVersion.CurrentVersion = expectedVersion;
            BaseModel<SchemaVersion>.Update(schemaVersion);

            // Logs which migration class moved the database to which version.
            var migration = new AppliedMigration()
            {
                ToVersion = expectedVersion,
                MigrationName = GetType().Name
            };
            BaseModel<AppliedMigration>.Insert(migration);

            return expectedVersion;
        }

        protected abstract void ApplyInner();
    }
    #endregion
}
