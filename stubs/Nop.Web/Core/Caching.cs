// Stand-in for the host (nopCommerce): cache keys, static cache (memory) and in-process locker. Not the real host.
using Microsoft.Extensions.Caching.Memory;

namespace Nop.Core.Caching
{
    public class CacheKey
    {
        public CacheKey(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }

    public interface IStaticCacheManager
    {
        Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire);
        Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters);
        CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters);
    }

    public class MemoryCacheManager : IStaticCacheManager
    {
        private readonly IMemoryCache _memoryCache;

        public MemoryCacheManager(IMemoryCache memoryCache)
        {
            _memoryCache = memoryCache;
        }

        /// <summary>
        /// Only entities become their Id; nopCommerce also turns null into text, lists of ids or
        /// entities into a hash and rounds decimals before string.Format.
        /// </summary>
        public CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters) =>
            cacheKeyParameters.Any() ? new(string.Format(cacheKey.Key, cacheKeyParameters.Select(p => p is BaseEntity entity ? entity.Id : p).ToArray())) : cacheKey;

        public async Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire)
        {
            if (_memoryCache.TryGetValue(key.Key, out T value))
                return value;
            value = await acquire();
            if (value != null)
                _memoryCache.Set(key.Key, value, TimeSpan.FromMinutes(60));
            return value;
        }

        public Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters)
        {
            _memoryCache.Remove(PrepareKeyForDefaultCache(cacheKey, cacheKeyParameters).Key);
            return Task.CompletedTask;
        }
    }

    public interface ILocker
    {
        bool PerformActionWithLock(string resource, TimeSpan expirationTime, Action action);
    }

    public class InProcessLocker : ILocker
    {
        private readonly Dictionary<string, DateTime> _locks = new();

        public bool PerformActionWithLock(string resource, TimeSpan expirationTime, Action action)
        {
            var expiresAt = DateTime.UtcNow.Add(expirationTime);
            lock (_locks)
            {
                if (_locks.TryGetValue(resource, out var heldUntil) && heldUntil > DateTime.UtcNow)
                    return false;
                _locks[resource] = expiresAt;
            }
            try
            {
                action();
                return true;
            }
            finally
            {
                lock (_locks)
                    if (_locks.TryGetValue(resource, out var heldUntil) && heldUntil == expiresAt)
                        _locks.Remove(resource);
            }
        }
    }
}
