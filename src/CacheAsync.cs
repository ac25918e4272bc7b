/*
 * Asynchronous counterpart of Cache: the base cache receives a content delegate that returns a
 * Task, plus a RedisCacheProviderAsync built from the server list, password, randomization flag
 * and timeouts. The shorter constructors chain into the full one with null parameters, and the
 * first also passes a null cache key. They keep the default timeouts.
 */
using StackExchange.Redis;

using System.Text.Json;

namespace Mirinex.Cache.Redis
{
    [Serializable]
    public class CacheAsync<T> : BaseCacheAsync<T> where T : class
    {
        public CacheAsync(TimeSpan expiration,
           Func<object, Task<T>> contentFunc,
            string[] serversUrl,
            string RedisBucketName,
            string username, string password, bool randomizeExpiration = true)
            : this(expiration, null, contentFunc, null, serversUrl, RedisBucketName, username, password, randomizeExpiration)
        {

        }

        public CacheAsync(TimeSpan expiration,
            string cacheKey, Func<object, Task<T>> contentFunc,
            string[] serversUrl,
            string RedisBucketName,
            string username, string password, bool randomizeExpiration = true)
            : this(expiration, cacheKey, contentFunc, null, serversUrl, RedisBucketName, username, password, randomizeExpiration)
        {

        }



        /// <summary>
        /// Defaults are 5000 ms to connect and 120000 ms for synchronous calls. A connection
        /// already shared for the same servers and password keeps the settings it was opened with.
        /// </summary>
        public CacheAsync(TimeSpan expiration,
            string cacheKey, Func<object, Task<T>> contentFunc, object parameters,
            string[] serversUrl,
            string RedisBucketName,
            string username, string password, bool randomizeExpiration = true,
            int connectTimeoutInMs = SharedConnections.ConnectTimeoutInMs, int syncTimeoutInMs = SharedConnections.SyncTimeoutInMs)
            : base(new RedisCacheProviderAsync<T>(serversUrl, password, randomizeExpiration, connectTimeoutInMs, syncTimeoutInMs), expiration, cacheKey, contentFunc, parameters)
        {

        }



    }
}
