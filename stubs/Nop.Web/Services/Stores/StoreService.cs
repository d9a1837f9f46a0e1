// Stand-in for the host (nopCommerce): stores and the store mapping of entities limited to stores. Not the real host.
using Nop.Core;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        Task<IList<Store>> GetAllStoresAsync();
        Task<Store> GetStoreByIdAsync(int storeId);
        bool ContainsHostValue(Store store, string host);
    }

    public class StoreService : IStoreService
    {
        private readonly IRepository<Store> _repository;

        public StoreService(IRepository<Store> repository)
        {
            _repository = repository;
        }

        public Task<IList<Store>> GetAllStoresAsync() =>
            Task.FromResult<IList<Store>>(_repository.Table.OrderBy(s => s.DisplayOrder).ThenBy(s => s.Id).ToList());

        public Task<Store> GetStoreByIdAsync(int storeId) => _repository.GetByIdAsync(storeId);

        public bool ContainsHostValue(Store store, string host)
        {
            ArgumentNullException.ThrowIfNull(store);
            if (string.IsNullOrEmpty(host))
                return false;

            var hosts = (store.Hosts ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            // nopCommerce matches only the comma-separated Hosts list, but this stub also accepts
            // the authority of store.Url, such as host:port.
            if (Uri.TryCreate(store.Url, UriKind.Absolute, out var url))
                hosts.Add(url.Authority);
            return hosts.Any(h => string.Equals(h, host.Trim(), StringComparison.InvariantCultureIgnoreCase));
        }
    }

    public interface IStoreMappingService
    {
        Task<bool> AuthorizeAsync<TEntity>(TEntity entity, int storeId) where TEntity : BaseEntity;
    }

    public class StoreMappingService : IStoreMappingService
    {
        private readonly IRepository<StoreMapping> _repository;

        public StoreMappingService(IRepository<StoreMapping> repository)
        {
            _repository = repository;
        }

        public Task<bool> AuthorizeAsync<TEntity>(TEntity entity, int storeId) where TEntity : BaseEntity
        {
            // A null entity throws here, where nopCommerce returns false.
            ArgumentNullException.ThrowIfNull(entity);
            if (storeId == 0 || entity.GetType().GetProperty("LimitedToStores")?.GetValue(entity) is not true)
                return Task.FromResult(true);

            var entityName = entity.GetType().Name;
            return Task.FromResult(_repository.Table.Any(m => m.EntityId == entity.Id && m.EntityName == entityName && m.StoreId == storeId));
        }
    }
}
