/*
 * Creates one AutoUpdateRedisCache per key, stored under the manager prefix joined to the key's
 * selected text. GetSafeInstance shares manager objects per name and type pair. The server list
 * and password are kept only to hand to each new cache.
 */
namespace Mirinex.Cache.Redis
{
    public class AutoUpdateCacheManager<T, Key> : ManagerBase<T, Key, AutoUpdateRedisCache<T>> where T : class
    {
        string[] serversUrl;
        string password = "";
        public AutoUpdateCacheManager(string keyPrefix, Func<Key, T> func, TimeSpan expiration, string[] serversUrl, string password, Func<Key, string>? keyValueSelector = null)
            : base(keyPrefix, func, expiration, keyValueSelector)
        {
            this.serversUrl = serversUrl;
            this.password = password;
        }

        protected override AutoUpdateRedisCache<T> getNewTCacheInstance(Key key, TimeSpan expiration, Func<Key, T> contentFunc)
        {
            // The lambda ignores its object argument and calls contentFunc with the captured key.
            return new AutoUpdateRedisCache<T>(expiration, keyPrefix + keyValueSelector(key), o => contentFunc(key), serversUrl, password);
        }

        public static AutoUpdateCacheManager<T, Key> GetSafeInstance(string instanceName, Func<Key, T> func, TimeSpan expiration, string[] serversUrl, string password, Func<Key, string>? keyValueSelector = null)
        {
            lock (instancesLock)
            {
                // Example: name "prices" with T string and Key int gives
                // "prices|System.String|System.Int32". A repeat call with that triple returns the
                // stored manager with its original delegate, expiration and servers.
                var innerKey = instanceName + "|" + typeof(T).ToString() + "|" + typeof(Key).ToString();
                if (instances.ContainsKey(innerKey) == false)
                    instances[innerKey] = new AutoUpdateCacheManager<T, Key>(instanceName, func, expiration, serversUrl, password, keyValueSelector);
                return (AutoUpdateCacheManager<T, Key>)instances[innerKey];
            }

        }
    }

}
