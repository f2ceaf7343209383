/*
 * Tests migrations on the one process-wide database. Every test first reads the shared _firstRun
 * result, so whichever test runs first performs the migration. The first run must reach version 25
 * with its seed data, a second run must leave every count unchanged, and a table must support
 * insert, update, query and delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;
using ObreFen.Data;
using ObreFen.Data.Database.Enities;
using Xunit;

namespace ObreFen.Tests.Data
{
    /// <summary>
    /// DbManager is one database per process: every test that uses it joins this collection, so none run at the same time.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection
    {
    }

    /// <summary>
    /// Joins the Database collection defined above.
    /// </summary>
    [Collection("Database")]
    public class DbManagerTests
    {
        // The first run in the process; the database is new unless another test migrated it first.
        static readonly Lazy<IResult> _firstRun = new Lazy<IResult>(() => DbManager.Instance.ApplyMigrations(LogManager.ServerLog));

        /// <summary>
        /// Both en-US and ru-RU must be present, compared case-insensitively. Extra codes are
        /// allowed.
        /// </summary>
        static bool HasBothLanguages(IEnumerable<string> codes)
        {
            return new[] { "en-US", "ru-RU" }.All(c => codes.Contains(c, StringComparer.OrdinalIgnoreCase));
        }

        [Fact]
        public void NewDatabaseMigratesToLastVersionWithSeeds()
        {
            Assert.True(_firstRun.Value.Ok, _firstRun.Value.Message);
            var db = DbManager.Instance;

            // There are 25 migrations, named UserVersion_0 through UserVersion_24 in ToVersion
            // order, and the schema version equals that count.
            Assert.Equal(25, SchemaVersion.First(x => true).CurrentVersion);
            Assert.Equal(Enumerable.Range(0, 25).Select(i => "UserVersion_" + i), AppliedMigration.GetList().OrderBy(x => x.ToVersion).Select(x => x.MigrationName));
            Assert.Equal(new[] { "Administrator", "Instructor" }, db.UserRoleDatas.GetList().Select(x => x.RoleName).OrderBy(x => x));

            // Only system roles that are not bound to a scenario are counted. There must be eight,
            // and each is localized in both languages.
            var roles = db.PlayerRoleDatas.GetList(x => x.IsSystem && x.Scenario == null);
            Assert.Equal(new[] { "Commander", "Default", "Engineer", "MachineGunner", "Medic", "Scout", "Sniper", "StormTrooper" }, roles.Select(x => x.Code).OrderBy(x => x));
            Assert.All(roles, r => Assert.True(HasBothLanguages(r.Localizations.Select(x => x.LocalizationCode)), r.Code));

            var weapons = db.WeaponDatas.Include(x => x.RecommendedRole).GetList(x => x.IsSystem);
            Assert.Equal(20, weapons.Count);
            Assert.All(weapons, w => Assert.Equal(15, w.Parameters.Count));
            Assert.All(weapons, w => Assert.NotNull(w.RecommendedRole.Code));
            // The sorted lists must be equal, so the non-system weapons cover exactly the same
            // weapon types, with the same counts, as the 20 system ones.
            Assert.Equal(weapons.Select(x => x.WeaponType).OrderBy(x => x), db.WeaponDatas.GetList(x => !x.IsSystem).Select(x => x.WeaponType).OrderBy(x => x));

            var scenarios = db.ScenarioDatas.GetList(x => x.IsSystem);
            // Codes are compared after Distinct, so there are nine distinct codes whatever the row
            // count.
            Assert.Equal(9, scenarios.Select(x => x.Code).Distinct().Count());
            Assert.DoesNotContain(scenarios, x => x.Code == "NightWatch");
            Assert.All(scenarios, s => Assert.True(HasBothLanguages(db.ScenarioLocalizationDatas.GetList(x => x.Scenario.Id == s.Id).Select(x => x.LocalizationCode)), s.Code));
            Assert.All(scenarios, s => Assert.Contains(s.Roles, r => r.Code == "Default"));
            Assert.All(scenarios, s => Assert.Contains(s.Parameters, p => p.Code == (uint)PrimitiveScenarioParameterCodes.MAXSCORE));
        }

        [Fact]
        public void SecondRunChangesNothing()
        {
            Assert.True(_firstRun.Value.Ok, _firstRun.Value.Message);
            var db = DbManager.Instance;
            // Snapshots the size of every seeded table, the number of applied migrations and the
            // schema version.
            Func<int[]> counts = () => new[]
            {
                db.UserRoleDatas.Count(), db.PlayerRoleDatas.Count(), db.PlayerRoleParameterDatas.Count(), db.PlayerRoleLocalizationDatas.Count(),
                db.WeaponDatas.Count(), db.WeaponParameterDatas.Count(), db.ScenarioDatas.Count(), db.ScenarioParameterDatas.Count(),
                db.ScenarioLocalizationDatas.Count(), AppliedMigration.Count(), SchemaVersion.First(x => true).CurrentVersion
            };
            var before = counts();

            // Running the migrations again must succeed and change none of the snapshot values.
            var result = db.ApplyMigrations(LogManager.ServerLog);

            Assert.True(result.Ok, result.Message);
            Assert.Equal(before, counts());
        }

        [Fact]
        public void TableInsertUpdateQueryDelete()
        {
            Assert.True(_firstRun.Value.Ok, _firstRun.Value.Message);
            var table = DbManager.Instance.TournamentDatas;
            // A Guid in the name keeps the queries below from matching other rows in the shared
            // database.
            var name = "Cup " + Guid.NewGuid();
            var tournament = new TournamentData { TournamentName = name };

            // Insert has to assign tournament.Id, since the lookup on the next line uses it.
            Assert.True(table.Insert(tournament));
            Assert.Equal(name, TournamentData.GetById(tournament.Id).TournamentName);

            tournament.TournamentName = name + " final";
            Assert.True(tournament.Update());
            // After the update exactly one row has the new name, it is the same row, and no row
            // keeps the old name.
            Assert.Equal(tournament.Id, Assert.Single(table.GetList(x => x.TournamentName == name + " final")).Id);
            Assert.Empty(table.GetList(x => x.TournamentName == name));

            Assert.True(table.Delete(tournament.Id));
            Assert.Null(table.GetById(tournament.Id));
        }
    }
}
