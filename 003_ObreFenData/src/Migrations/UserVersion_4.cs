namespace ObreFen.Data.Migrations
{
    /// <summary>
    /// Changes no data: moves the database from version 4 on to 5, so that UserVersion_5 and later apply.
    /// </summary>
    [MigrationVersion(4)]
    public class UserVersion_4 : MigrationBase
    {
        protected override void ApplyInner()
        {
        }
    }
}
