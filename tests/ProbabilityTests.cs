/*
 * Runs each job against the PostgreSQL database named by PROBABILITY_DB.
 */
using System;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Linq;
using Sellerix.Probability.DAL.Migrations;
using Sellerix.Probability.DAL.Models;
using Sellerix.Probability.DAL.Repository;
using Sellerix.Probability.DAL.Repository.NpgsqlEF.Repositories;
using Xunit;

namespace Sellerix.Probability.DAL.Tests
{
    public class ProbabilityTests
    {
        static readonly string Db = Environment.GetEnvironmentVariable("PROBABILITY_DB");
        readonly DbMigrator migrator = new DbMigrator(new Configuration { TargetDatabase = new DbConnectionInfo(Db, "Npgsql") });

        long Count(string sql)
        {
            using (var context = new ProbabilityContext(Db))
            {
                return context.Database.SqlQuery<long>("SELECT count(*) FROM " + sql).Single();
            }
        }

        [Fact]
        public void MigratesUpAndDown()
        {
            migrator.Update("0");
            Assert.Equal(0, Count("information_schema.tables WHERE table_schema = 'dbo'"));
            migrator.Update();
            Assert.Equal(3, Count("dbo.\"__MigrationHistory\""));
            Assert.Equal(1, Count("pg_indexes WHERE indexname = 'IX_DropedBaseItemId_Slot'"));
            Assert.Equal(1, Count("information_schema.referential_constraints WHERE delete_rule = 'CASCADE'"));
            migrator.Update("AddBaseItemSlot");
            Assert.Equal(0, Count("information_schema.columns WHERE column_name = 'DropSlotLimit'"));
            migrator.Update();
            Assert.Equal(1, Count("information_schema.columns WHERE column_name = 'DropSlotLimit'"));
        }

        [Fact]
        public void CreatesRows()
        {
            migrator.Update();
            using (var context = new ProbabilityContext(Db))
            {
                context.BaseItemSlots.Add(new BaseItemSlot { DropedBaseItemId = 5, Slot = 1 });
                context.SaveChanges();
                var repository = new BaseItemProbabilityRepository(context);
                var row = repository.Create(5, 1, 7, "1", 0.2);
                context.SaveChanges();
                Assert.True(row.Id > 0);
                var pairs = repository.GetBaseBaseItemIdLevelAndProbabilityAsKeyValuePairsArray(5, null);
                Assert.Equal(7, pairs.Single().Key.BaseItemId);
            }
        }
    }
}
