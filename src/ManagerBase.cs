/*
 * Keeps one cache per key, made once under a lock by getNewTCacheInstance with the manager's
 * expiration and delegate, and reads or removes a key's value through that cache. The static
 * instances dictionary backs each manager's GetSafeInstance.
 */
namespace Mirinex.Cache.Redis
{
    public abstract class ManagerBase<T, Key, TCache> where T : class where TCache : BaseCache<T>
    {
        protected static readonly object instancesLock = new object();
        protected static Dictionary<string, object> instances = new Dictionary<string, object>();

        protected readonly string keyPrefix;
        protected readonly Func<Key, string> keyValueSelector;
        readonly Func<Key, T> func;
        readonly TimeSpan expiration;
        readonly Dictionary<Key, TCache> caches = new Dictionary<Key, TCache>();

        protected ManagerBase(string keyPrefix, Func<Key, T> func, TimeSpan expiration, Func<Key, string> keyValueSelector)
        {
            this.keyPrefix = keyPrefix;
            this.func = func;
            this.expiration = expiration;
            this.keyValueSelector = keyValueSelector ?? (k => k.ToString());
        }

        protected abstract TCache getNewTCacheInstance(Key key, TimeSpan expiration, Func<Key, T> contentFunc);

        TCache cacheFor(Key key)
        {
            lock (caches)
            {
                if (caches.TryGetValue(key, out var cache) == false)
                    caches[key] = cache = getNewTCacheInstance(key, expiration, func);
                return cache;
            }
        }

        public T Get(Key key) => cacheFor(key).Get();

        public void Remove(Key key) => cacheFor(key).Remove();
    }
}
