/*
 * Base of the repositories: adds entities to the context's set and finds one by its key, or creates
 * a default one; nothing here saves.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Sellerix.DAL.Repositories.DbHelper;

namespace Sellerix.DAL.Repositories.BaseRepositories
{
    public abstract class BaseRepository<TEntity, TKey> where TEntity : class
    {
        protected BaseRepository(BaseEntityContext dbContext)
        {
            DbSet = dbContext.Set<TEntity>();
        }

        protected DbSet<TEntity> DbSet { get; }

        protected TEntity Add(TEntity entity)
        {
            return DbSet.Add(entity);
        }

        protected TEntity FindOrCreate(TKey id)
        {
            return DbSet.FirstOrDefault(ByPk(id)) ?? CreateDefault(id);
        }

        protected async Task<TEntity> FindOrCreateAsync(TKey id, CancellationToken? cancellationToken)
        {
            return await DbSet.FirstOrDefaultAsync(ByPk(id), cancellationToken ?? CancellationToken.None)
                   ?? CreateDefault(id);
        }

        protected abstract TEntity CreateDefault(TKey id);

        protected abstract Expression<Func<TEntity, bool>> ByPk(TKey id);
    }
}
