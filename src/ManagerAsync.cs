/*
 * Manages asynchronous Redis caches, one CacheAsync per key, whose content delegate returns a
 * Task. Each cache is stored under the manager prefix plus the key's selected text and receives
 * the server list, password and timeouts held in the fields. GetSafeInstance returns one shared
 * manager per name, value type and key type, creating it under a lock when absent.
 */
namespace Mirinex.Cache.Redis
{
    public class ManagerAsync<T, Key> : ManagerBaseAsync<T, Key, CacheAsync<T>> where T : class
    {
        int connectTimeoutInMs;
        int syncTimeoutInMs;
        private string[] serversUrl;
        string bucketName = "";
        string username = "";
        string password = "";
        public ManagerAsync(string keyPrefix, Func<Key, Task<T>> func, TimeSpan expiration, string[] serversUrl, string RedisBucketName, string username, string password, int connectTimeoutInMs = SharedConnections.ConnectTimeoutInMs, int syncTimeoutInMs = SharedConnections.SyncTimeoutInMs, Func<Key, string> keyValueSelector = null)
            : base(keyPrefix, func, expiration, keyValueSelector)
        {
            bucketName = RedisBucketName;
            this.serversUrl = serversUrl;
            this.username = username;
            this.password = password;
            this.connectTimeoutInMs = connectTimeoutInMs;
            this.syncTimeoutInMs = syncTimeoutInMs;
        }

        protected override CacheAsync<T> getNewTCacheInstance(Key key, TimeSpan expiration, Func<Key, Task<T>> contentFunc)
        {
            // Captures key so the per-cache delegate, which ignores its object argument, calls
            // contentFunc(key) and returns its task without awaiting it.
            return new CacheAsync<T>(expiration, keyPrefix + keyValueSelector(key), o => contentFunc(key), null, serversUrl, bucketName, username, password, connectTimeoutInMs: connectTimeoutInMs, syncTimeoutInMs: syncTimeoutInMs);
        }

        public static ManagerAsync<T, Key> GetSafeInstance(string instanceName, Func<Key, Task<T>> func, TimeSpan expiration, string[] serversUrl, string RedisBucketName, string username, string password, int connectTimeoutInMs = SharedConnections.ConnectTimeoutInMs, int syncTimeoutInMs = SharedConnections.SyncTimeoutInMs, Func<Key, string> keyValueSelector = null)
        {
            lock (instancesLock)
            {
                // The name and both full type names form the lookup key, so one name used with
                // different types yields separate managers. Repeat calls return the stored manager
                // and their own arguments are not used.
                var innerKey = instanceName + "|" + typeof(T).ToString() + "|" + typeof(Key).ToString();
                if (instances.ContainsKey(innerKey) == false)
                    instances[innerKey] = new ManagerAsync<T, Key>(instanceName, func, expiration, serversUrl, RedisBucketName, username, password, connectTimeoutInMs, syncTimeoutInMs, keyValueSelector);
                return (ManagerAsync<T, Key>)instances[innerKey];
            }

        }
    }
}
