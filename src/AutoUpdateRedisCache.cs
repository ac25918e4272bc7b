/*
 * Connects the auto-updating cache base to Redis storage by giving it a RedisCacheProvider built
 * from the server list, password and expiration randomization flag. The two shorter constructors
 * chain into the full one, passing null for the cache key and for the parameters they lack.
 */
using StackExchange.Redis;

using System.Text.Json;

namespace Mirinex.Cache.Redis
{
    [Serializable]
    public class AutoUpdateRedisCache<T> : AutoUpdatebleCache<T> where T : class
    {
        public AutoUpdateRedisCache(TimeSpan expiration,
            Func<object, T> contentFunc,
            string[] serversUrl,
            string password, bool randomizeExpiration = true)
            : this(expiration, null, contentFunc, null, serversUrl, password, randomizeExpiration)
        {

        }

        public AutoUpdateRedisCache(TimeSpan expiration,
            string cacheKey, Func<object, T> contentFunc,
            string[] serversUrl,
            string password, bool randomizeExpiration = true)
            : this(expiration, cacheKey, contentFunc, null, serversUrl, password, randomizeExpiration)
        {

        }

        /// <summary>
        /// No timeouts are passed, so the provider takes the SharedConnections defaults of 5000 ms
        /// to connect and 120000 ms for synchronous calls.
        /// </summary>
        public AutoUpdateRedisCache(TimeSpan expiration,
            string cacheKey, Func<object, T> contentFunc, object parameters,
            string[] serversUrl,
            string password, bool randomizeExpiration = true)
            : base(new RedisCacheProvider<T>(serversUrl, password, randomizeExpiration), expiration, cacheKey, contentFunc, parameters)
        {

        }
    }
}
