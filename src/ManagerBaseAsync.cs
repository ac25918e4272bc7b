/*
 * Asynchronous counterpart of ManagerBase: one CacheAsync-style cache per key, read and removed
 * through the async path.
 */
namespace Mirinex.Cache.Redis
{
    public abstract class ManagerBaseAsync<T, Key, TCache> where T : class where TCache : BaseCacheAsync<T>
    {
        /// <summary>
        /// Static fields of a generic class exist once per closed type, so each set of type
        /// arguments has its own lock and dictionary.
        /// </summary>
        protected static readonly object instancesLock = new object();
        protected static Dictionary<string, object> instances = new Dictionary<string, object>();

        protected readonly string keyPrefix;
        protected readonly Func<Key, string> keyValueSelector;
        readonly Func<Key, Task<T>> func;
        readonly TimeSpan expiration;
        readonly Dictionary<Key, TCache> caches = new Dictionary<Key, TCache>();

        protected ManagerBaseAsync(string keyPrefix, Func<Key, Task<T>> func, TimeSpan expiration, Func<Key, string> keyValueSelector)
        {
            this.keyPrefix = keyPrefix;
            this.func = func;
            this.expiration = expiration;
            this.keyValueSelector = keyValueSelector ?? (k => k.ToString());
        }

        protected abstract TCache getNewTCacheInstance(Key key, TimeSpan expiration, Func<Key, Task<T>> contentFunc);

        TCache cacheFor(Key key)
        {
            // Lookup and creation share one lock, so concurrent first calls for a key get the same
            // cache; the lock is released before anything is awaited.
            lock (caches)
            {
                // A null key throws here, since Dictionary rejects null keys.
                if (caches.TryGetValue(key, out var cache) == false)
                    caches[key] = cache = getNewTCacheInstance(key, expiration, func);
                return cache;
            }
        }

        public Task<T> GetAsync(Key key) => cacheFor(key).GetAsync();

        /// <summary>
        /// Removing a key not seen before still builds its cache first, then removes through it.
        /// </summary>
        public Task RemoveAsync(Key key) => cacheFor(key).RemoveAsync();
    }
}
