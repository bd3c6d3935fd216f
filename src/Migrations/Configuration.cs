/*
 * Migrations settings of the context: automatic migrations are off, and the migrations are the
 * classes of this namespace.
 */
using System.Data.Entity.Migrations;
using Sellerix.Probability.DAL.Repository;

namespace Sellerix.Probability.DAL.Migrations
{
    public class Configuration : DbMigrationsConfiguration<ProbabilityContext>
    {
    }
}
