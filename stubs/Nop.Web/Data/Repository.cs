// Stand-in for the host (nopCommerce): entity repository over linq2db, publishing entity events. Not the real host.
using LinqToDB;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Events;
using Nop.Services.Events;

namespace Nop.Data
{
    public interface IRepository<TEntity> where TEntity : BaseEntity
    {
        IQueryable<TEntity> Table { get; }
        Task<TEntity> GetByIdAsync(int? id);
        Task<IList<TEntity>> GetAllAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null);
        IList<TEntity> GetAll(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null, Func<IStaticCacheManager, CacheKey> getCacheKey = null);
        Task InsertAsync(TEntity entity);
        Task UpdateAsync(TEntity entity);
        Task DeleteAsync(TEntity entity);
        Task DeleteAsync(IList<TEntity> entities);
    }

    public class EntityRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity
    {
        private readonly DataConnectionScope _scope;
        private readonly IEventPublisher _eventPublisher;

        public EntityRepository(DataConnectionScope scope, IEventPublisher eventPublisher)
        {
            _scope = scope;
            _eventPublisher = eventPublisher;
        }

        private LinqToDB.Data.DataConnection Connection => _scope.For(typeof(TEntity));

        public IQueryable<TEntity> Table => Connection.GetTable<TEntity>();

        public async Task<TEntity> GetByIdAsync(int? id) =>
            id is > 0 ? await Table.FirstOrDefaultAsync(e => e.Id == id.Value) : null;

        public async Task<IList<TEntity>> GetAllAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null) =>
            await (func?.Invoke(Table) ?? Table).ToListAsync();

        /// <summary>
        /// The getCacheKey argument is ignored here, so every call queries the database; in
        /// nopCommerce a non-null key makes the result go through the static cache.
        /// </summary>
        public IList<TEntity> GetAll(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null, Func<IStaticCacheManager, CacheKey> getCacheKey = null) =>
            (func?.Invoke(Table) ?? Table).ToList();

        public async Task InsertAsync(TEntity entity)
        {
            entity.Id = await Connection.InsertWithInt32IdentityAsync(entity);
            await _eventPublisher.PublishAsync(new EntityInsertedEvent<TEntity>(entity));
        }

        public async Task UpdateAsync(TEntity entity)
        {
            await Connection.UpdateAsync(entity);
            await _eventPublisher.PublishAsync(new EntityUpdatedEvent<TEntity>(entity));
        }

        /// <summary>
        /// Always deletes the row; nopCommerce instead sets Deleted on entities that implement
        /// ISoftDeletedEntity and updates them.
        /// </summary>
        public async Task DeleteAsync(TEntity entity)
        {
            await Connection.DeleteAsync(entity);
            await _eventPublisher.PublishAsync(new EntityDeletedEvent<TEntity>(entity));
        }

        public async Task DeleteAsync(IList<TEntity> entities)
        {
            foreach (var entity in entities)
                await DeleteAsync(entity);
        }
    }
}
