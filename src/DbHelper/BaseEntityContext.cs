/*
 * The context a repository takes; it owns the connection it is given.
 */
using System.Data.Common;
using System.Data.Entity;

namespace Sellerix.DAL.Repositories.DbHelper
{
    public class BaseEntityContext : DbContext
    {
        public BaseEntityContext(DbConnection connection) : base(connection, true)
        {
        }
    }
}
