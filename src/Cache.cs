/*
 * Binds the synchronous base cache to Redis by giving it a RedisCacheProvider built from the
 * server list, password, randomization flag and connection timeouts. The two shorter constructors
 * chain into the full one with null parameters, and the first also passes a null cache key. Both
 * always use the default timeouts.
 */
using StackExchange.Redis;

using System.Text.Json;

namespace Mirinex.Cache.Redis
{
    [Serializable]
    public class Cache<T> : BaseCache<T> where T : class
    {
        public Cache(TimeSpan expiration,
            Func<object, T> contentFunc,
            string[] serversUrl,
            string RedisBucketName,
            string username, string password, bool randomizeExpiration = true)
            : this(expiration, null, contentFunc, null, serversUrl, RedisBucketName, username, password, randomizeExpiration)
        {

        }

        public Cache(TimeSpan expiration,
            string cacheKey, Func<object, T> contentFunc,
            string[] serversUrl,
            string RedisBucketName,
            string username, string password, bool randomizeExpiration = true)
            : this(expiration, cacheKey, contentFunc, null, serversUrl, RedisBucketName, username, password, randomizeExpiration)
        {

        }



        /// <summary>
        /// Shared connections are keyed only by servers and password, so these timeouts apply only
        /// if this provider opens the first connection for that pair.
        /// </summary>
        public Cache(TimeSpan expiration,
            string cacheKey, Func<object, T> contentFunc, object parameters,
            string[] serversUrl,
            string RedisBucketName,
            string username, string password, bool randomizeExpiration = true,
            int connectTimeoutInMs = SharedConnections.ConnectTimeoutInMs, int syncTimeoutInMs = SharedConnections.SyncTimeoutInMs)
            : base(new RedisCacheProvider<T>(serversUrl, password, randomizeExpiration, connectTimeoutInMs, syncTimeoutInMs), expiration, cacheKey, contentFunc, parameters)
        {

        }

    }
}
