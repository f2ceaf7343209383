/*
 * A stored record of a schema migration: its name and target version.
 */
namespace ObreFen.Data.Database.Enities
{
    public class AppliedMigration : BaseModel<AppliedMigration>
    {
        public int ToVersion { get; set; }
        public string MigrationName { get; set; }
    }
}
