/*
 * Reads and writes drop chance rows through the shared base repository. New rows go through Add,
 * and existing rows are found or created by id and then passed to the entity's Update. Every
 * filter query comes from one private builder that narrows the table by each argument given. The
 * pair lookup runs that builder for a dropped item and slot, and turns each row into an item/level
 * key paired with its chance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sellerix.DAL.Repositories.DbHelper;
using Sellerix.DAL.Repositories.BaseRepositories;
using Sellerix.Probability.DAL.Models;
using NpgsqlTypes;
using Sellerix.Probability.Common.Types;

namespace Sellerix.Probability.DAL.Repository.NpgsqlEF.Repositories
{
    public class BaseItemProbabilityRepository : BaseRepository<BaseItemProbability, int>,
                                                 IBaseItemProbabilityRepository
    {
        public BaseItemProbabilityRepository(BaseEntityContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Builds the entity from the given values and returns what the base Add returns;
        /// baseItemSlot may stay null.
        /// </summary>
        public BaseItemProbability Create(int dropedBaseItemId,
                                          short slot,
                                          int baseItemId,
                                          string value,
                                          double probability,
                                          BaseItemSlot baseItemSlot = null)
        {
            return Add(new BaseItemProbability(
                dropedBaseItemId,
                slot,
                baseItemId,
                value,
                probability,
                baseItemSlot
            ));
        }

        /// <summary>
        /// The id argument is not passed on: the entity is added empty, and its key is left to the
        /// identity column that Init creates.
        /// </summary>
        protected override BaseItemProbability CreateDefault(int id)
        {
            return Add(new BaseItemProbability());
        }

        [System.Obsolete("Please use 'CreateOrUpdateAsync'")]
        public BaseItemProbability CreateOrUpdate(int id,
                                                        int? dropedBaseItemId = null,
                                                        short? slot = null,
                                                        int? baseItemId = null,
                                                        string value = null,
                                                        double? probability = null,
                                                        BaseItemSlot baseItemSlot = null)
        {
            var data = FindOrCreate(id);
            // Null arguments reach Update unchanged; neither this nor the async version calls save
            // itself, so both return the entity after Update.
            data.Update(dropedBaseItemId, slot, baseItemId, value, probability, baseItemSlot);

            return data;
        }

        public async Task<BaseItemProbability> CreateOrUpdateAsync(int id,
                                                        int? dropedBaseItemId = null,
                                                        short? slot = null,
                                                        int? baseItemId = null,
                                                        string value = null,
                                                        double? probability = null,
                                                        BaseItemSlot baseItemSlot = null,
                                                        CancellationToken? cancellationToken = null)
        {
            // A null cancellationToken is passed on unchanged to the base lookup.
            var data = await FindOrCreateAsync(id, cancellationToken);
            data.Update(dropedBaseItemId, slot, baseItemId, value, probability, baseItemSlot);

            return data;
        }

        /// <summary>
        /// Starts from the whole DbSet and adds one Where for each non-null argument, so all given
        /// filters must hold at once, and no arguments match every row. Example: dropedBaseItemId 5
        /// and slot 2 select only rows with both values. The query is only built here, not run.
        /// </summary>
        private IQueryable<BaseItemProbability> QueryInternal(int? id = null,
                                                              int? dropedBaseItemId = null,
                                                              short? slot = null,
                                                              int? baseItemId = null,
                                                              string value = null,
                                                              double? probability = null)
        {
            var databaseStatement = DbSet as IQueryable<BaseItemProbability>;
            if (id != null)
            {
                databaseStatement = databaseStatement.Where(entry => entry.Id == id.Value);
            }
            if (dropedBaseItemId != null)
            {
                databaseStatement = databaseStatement.Where(entry => entry.DropedBaseItemId == dropedBaseItemId.Value);
            }
            if (slot != null)
            {
                databaseStatement = databaseStatement.Where(entry => entry.Slot == slot.Value);
            }
            if (baseItemId != null)
            {
                databaseStatement = databaseStatement.Where(entry => entry.BaseItemId == baseItemId.Value);
            }
            if (value != null)
            {
                // A null value means no filter, so rows whose Value is null cannot be selected
                // this way.
                databaseStatement = databaseStatement.Where(entry => entry.Value == value);
            }
            if (probability != null)
            {
                // Doubles are compared for exact equality in the database, so only the stored
                // value itself matches.
                databaseStatement = databaseStatement.Where(entry => entry.Probability == probability.Value);
            }

            return databaseStatement;
        }

        [System.Obsolete("Please move all query logic to partial Repository file")]
        public IQueryable<BaseItemProbability> Query(int? id = null,
                                                              int? dropedBaseItemId = null,
                                                              short? slot = null,
                                                              int? baseItemId = null,
                                                              string value = null,
                                                              double? probability = null)
        {
            return QueryInternal(id, dropedBaseItemId, slot, baseItemId, value, probability);
        }

        /// <summary>
        /// The base class uses this expression to match one entity by its key.
        /// </summary>
        protected override System.Linq.Expressions.Expression<System.Func<BaseItemProbability, bool>> ByPk(int id)
        {
            return x=>x.Id == id;
        }

        /// <summary>
        /// A null slot adds no slot filter, so rows from every slot of the dropped item come back.
        /// ToList runs the query first, so each BaseItemIdLevel is built in memory rather than
        /// translated to SQL. Example: rows (item 7, value "1", 0.2) and (item 8, value "2", 0.8)
        /// give two pairs with those chances, and an unknown dropped item gives an empty array.
        /// </summary>
        public KeyValuePair<BaseItemIdLevel, double>[] GetBaseBaseItemIdLevelAndProbabilityAsKeyValuePairsArray(int droppedBaseItemId,
            short? slot)
        {
            return QueryInternal(dropedBaseItemId: droppedBaseItemId, slot: slot)
                .ToList()
                .Select(baseItemProbability =>
                    new KeyValuePair<BaseItemIdLevel, double>(
                        new BaseItemIdLevel(baseItemProbability.BaseItemId, baseItemProbability.Value),
                        baseItemProbability.Probability))
                .ToArray();

        }
    }
}
