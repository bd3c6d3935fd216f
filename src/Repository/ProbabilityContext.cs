/*
 * The context of the drop chance schema on PostgreSQL, the code-based EF configuration that registers
 * the provider under "Npgsql", and the repository's interface.
 */
using System.Data.Entity;
using Npgsql;
using Sellerix.DAL.Repositories.DbHelper;
using Sellerix.Probability.DAL.Models;

namespace Sellerix.Probability.DAL.Repository
{
    public interface IBaseItemProbabilityRepository
    {
    }

    public class ProbabilityContext : BaseEntityContext
    {
        /// <summary>
        /// Chains to the string constructor with a null connection string, so a context built this
        /// way has a connection with no string.
        /// </summary>
        public ProbabilityContext() : this(null)
        {
        }

        /// <summary>
        /// The base gets this new NpgsqlConnection as owned by the context, so disposing the
        /// context disposes the connection as well.
        /// </summary>
        public ProbabilityContext(string connectionString) : base(new NpgsqlConnection(connectionString))
        {
        }

        public DbSet<BaseItemProbability> BaseItemProbabilities { get; set; }
        public DbSet<BaseItemSlot> BaseItemSlots { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // BaseItemSlot has a composite key, and the order of the anonymous type's properties
            // sets the key's column order: DropedBaseItemId, then Slot.
            modelBuilder.Entity<BaseItemSlot>().HasKey(s => new { s.DropedBaseItemId, s.Slot });
        }
    }

    /// <summary>
    /// EF6 finds this DbConfiguration because it sits in the context's assembly. Each registration
    /// uses the invariant name "Npgsql", which the tests also pass to DbConnectionInfo.
    /// </summary>
    public class ProbabilityDbConfiguration : DbConfiguration
    {
        public ProbabilityDbConfiguration()
        {
            SetProviderServices("Npgsql", NpgsqlServices.Instance);
            SetProviderFactory("Npgsql", NpgsqlFactory.Instance);
            SetMigrationSqlGenerator("Npgsql", () => new NpgsqlMigrationSqlGenerator());
        }
    }
}
