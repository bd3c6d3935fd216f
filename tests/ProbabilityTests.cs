/*
 * Migrates, writes and reads drop chances in the PostgreSQL database that PROBABILITY_DB names.
 */
using System;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Threading.Tasks;
using Sellerix.Probability.DAL.Migrations;
using Sellerix.Probability.DAL.Models;
using Sellerix.Probability.DAL.Repository;
using Sellerix.Probability.DAL.Repository.NpgsqlEF.Repositories;
using Xunit;

namespace Sellerix.Probability.DAL.Tests
{
    public class ProbabilityTests
    {
        /// <summary>
        /// The connection string comes from PROBABILITY_DB, and the same string drives the migrator
        /// and every context.
        /// </summary>
        static readonly string Db = Environment.GetEnvironmentVariable("PROBABILITY_DB");
        readonly DbMigrator migrator = new DbMigrator(new Configuration { TargetDatabase = new DbConnectionInfo(Db, "Npgsql") });
        readonly ProbabilityContext context = new ProbabilityContext(Db);
        readonly BaseItemProbabilityRepository repository;

        /// <summary>
        /// xUnit makes a new instance for each test, so every test runs after this setup. The setup
        /// migrates to the latest migration, resets the slot rows of item 5 (slots 1 and 2) and
        /// saves two chances: item 7, "1", 0.2 and item 8, "2", 0.8.
        /// </summary>
        public ProbabilityTests()
        {
            migrator.Update();
            context.Database.ExecuteSqlCommand("DELETE FROM dbo.\"BaseItemSlots\"; INSERT INTO dbo.\"BaseItemSlots\" VALUES (5, 1, 0), (5, 2, 0)");
            repository = new BaseItemProbabilityRepository(context);
            repository.Create(5, 1, 7, "1", 0.2);
            repository.Create(5, 2, 8, "2", 0.8);
            context.SaveChanges();
        }

        const string Columns = "information_schema.columns WHERE table_schema = 'dbo'";

        long Count(string from) => context.Database.SqlQuery<long>("SELECT count(*) FROM " + from).Single();

        /// <summary>
        /// Reads through a separate context so the rows come from the database rather than from
        /// entities the test's context tracks; the rows are ordered by Id.
        /// </summary>
        BaseItemProbability[] Stored() => new ProbabilityContext(Db).BaseItemProbabilities.OrderBy(r => r.Id).ToArray();

        [Fact]
        public void MigratesAndReverts()
        {
            // The constructor has already migrated to the latest migration, so this goes down to
            // AddBaseItemSlot; "0" then reverts every migration.
            migrator.Update("AddBaseItemSlot");
            Assert.Equal(16, Count(Columns));
            migrator.Update("0");
            Assert.Equal(0, Count(Columns));
            migrator.Update();
            Assert.Equal(17, Count(Columns));
            // Three history rows mean three migrations are applied.
            Assert.Equal(3, Count("dbo.\"__MigrationHistory\""));
            Assert.Equal(1, Count("pg_indexes WHERE indexname = 'IX_DropedBaseItemId_Slot'"));
            Assert.Equal(1, Count("pg_constraint WHERE confdeltype = 'c'"));
        }

        [Fact]
        public void CreatesRowsAndRefusesOneWithoutSlot()
        {
            var row = repository.Create(5, 1, 9, null, 0.5);
            context.SaveChanges();
            Assert.Equal(Stored()[2].Id, row.Id);
            // Item 6 has no slot row, so saving a chance for it breaks the (DropedBaseItemId,
            // Slot) reference and SaveChanges throws.
            repository.Create(6, 1, 9, null, 0.5);
            Assert.Throws<DbUpdateException>(() => context.SaveChanges());
        }

        [Fact]
        public async Task CreatesOrUpdatesById()
        {
            var id = (int)Stored()[0].Id;
            // Only probability is passed, so BaseItemId 7 and Value "1" are kept, as the assert
            // below checks.
            await repository.CreateOrUpdateAsync(id, probability: 0.3);
            // The test expects id + 9 to match no row, so a third row with item 9 is created.
            repository.CreateOrUpdate(id + 9, 5, 2, 9, "3", 0.1);
            context.SaveChanges();
            var rows = Stored();
            Assert.Equal((7, "1", 0.3), (rows[0].BaseItemId, rows[0].Value, rows[0].Probability));
            Assert.Equal(9, rows[2].BaseItemId);
        }

        [Fact]
        public void QueriesByEveryArgument()
        {
            Assert.Equal(2, repository.Query().Count());
            Assert.Equal(8, repository.Query(dropedBaseItemId: 5, slot: 2).Single().BaseItemId);
            // Filters combine, and no row has both value "1" and chance 0.8.
            Assert.Empty(repository.Query(value: "1", probability: 0.8));
        }

        [Fact]
        public void PairsItemLevelsWithChances()
        {
            var pairs = repository.GetBaseBaseItemIdLevelAndProbabilityAsKeyValuePairsArray;
            Assert.Equal(2, pairs(5, null).Length);
            var pair = pairs(5, 2).Single();
            Assert.Equal((8, "2", 0.8), (pair.Key.BaseItemId, pair.Key.Level, pair.Value));
            // Item 6 has no rows, so the result is an empty array, which Assert.Empty needs.
            Assert.Empty(pairs(6, null));
        }
    }
}
