/*
 * A stored row holding the database schema's current version number.
 */
namespace ObreFen.Data.Database.Enities
{
    public class SchemaVersion : BaseModel<SchemaVersion>
    {
        public int CurrentVersion { get; set; }
    }
}
