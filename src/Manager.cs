/*
 * Manages synchronous Redis caches, one Cache per key, each stored under the manager prefix plus
 * the key's selected text and filled by calling the manager delegate with that key. The connection
 * settings held in the fields are copied into every new cache. GetSafeInstance shares one manager
 * per name, value type and key type, creating it under a lock on first use.
 */
using StackExchange.Redis;

namespace Mirinex.Cache.Redis
{
    public class Manager<T, Key> : ManagerBase<T, Key, Cache<T>> where T : class
    {
        readonly int connectTimeoutInMs;
        readonly int syncTimeoutInMs;
        private string[] serversUrl;
        string bucketName = "";
        string username = "";
        string password = "";
        public Manager(string keyPrefix, Func<Key, T> func, TimeSpan expiration, string[] serversUrl, string RedisBucketName, string username, string password, int connectTimeoutInMs = SharedConnections.ConnectTimeoutInMs, int syncTimeoutInMs = SharedConnections.SyncTimeoutInMs, Func<Key, string> keyValueSelector = null)
            : base(keyPrefix, func, expiration, keyValueSelector)
        {
            bucketName = RedisBucketName;
            this.serversUrl = serversUrl;
            this.username = username;
            this.password = password;
            this.connectTimeoutInMs = connectTimeoutInMs;
            this.syncTimeoutInMs = syncTimeoutInMs;
        }

        protected override Cache<T> getNewTCacheInstance(Key key, TimeSpan expiration, Func<Key, T> contentFunc)
        {
            // The lambda ignores the object it receives and passes the captured key to
            // contentFunc; randomizeExpiration is left at its default of true.
            return new Cache<T>(expiration, keyPrefix + keyValueSelector(key), o => contentFunc(key), null, serversUrl, bucketName, username, password, connectTimeoutInMs: connectTimeoutInMs, syncTimeoutInMs: syncTimeoutInMs);
        }

        public static Manager<T, Key> GetSafeInstance(string instanceName, Func<Key, T> func, TimeSpan expiration, string[] serversUrl, string RedisBucketName, string username, string password, int connectTimeoutInMs = SharedConnections.ConnectTimeoutInMs, int syncTimeoutInMs = SharedConnections.SyncTimeoutInMs, Func<Key, string> keyValueSelector = null)
        {
            lock (instancesLock)
            {
                // Example: name "users" with T Profile and Key Guid gives "users|" followed by
                // both full type names joined by "|". A later call with the same name and types
                // returns the first manager unchanged, whatever arguments it passes.
                var innerKey = instanceName + "|" + typeof(T).ToString() + "|" + typeof(Key).ToString();
                if (instances.ContainsKey(innerKey) == false)
                    instances[innerKey] = new Manager<T, Key>(instanceName, func, expiration, serversUrl, RedisBucketName, username, password, connectTimeoutInMs, syncTimeoutInMs, keyValueSelector);
                return (Manager<T, Key>)instances[innerKey];
            }

        }
    }

}
