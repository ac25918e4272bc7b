/*
 * Asynchronous twin of RedisCacheProvider: entries are kept in Redis as JSON strings over a
 * connection from SharedConnections, and each operation awaits the StackExchange.Redis async call.
 * Init must be called before any other member because it fills the connection field. Keys longer
 * than 1024 UTF-8 bytes become a base64 hash and others are normalized. Non-zero expirations are
 * shifted randomly by up to 5% either way, and missing or unreadable values come back as null.
 */
using Mirinex.Log;

using StackExchange.Redis;

using System.Text.Json;

namespace Mirinex.Cache.Redis
{
    public class RedisCacheProviderAsync<T> : ICacheProviderAsync<T> where T : class
    {
        public static Logger Logger = Logger.CreateLogger("Mirinex.CacheAsync.V20.Redis");
        /// <summary>
        /// Seeded with a constant, so each process start yields the same offset sequence. It is
        /// static per closed generic type, so all providers of one T share it.
        /// </summary>
        static Random Rnd = new Random(39475);
        /// <summary>
        /// Applied only in Deserialize, where property names match regardless of case and public
        /// fields are filled. Writing uses the serializer defaults.
        /// </summary>
        internal static JsonSerializerOptions jSerOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            IncludeFields = true,
        };


        /// <summary>
        /// Set by Init; null before it.
        /// </summary>
        private ConnectionMultiplexer redis;

        readonly int connectTimeoutInMs;
        readonly int syncTimeoutInMs;
        private string[] serversUrl;

        /// <summary>
        /// Stands for a null object in stored text.
        /// </summary>
        private const string nullString = "/*null*/";
        private bool disposedValue;
        private bool randomizeExpiration = true;
        string password = "";
        public RedisCacheProviderAsync(string[] serversUrl, string password, bool randomizeExpiration = true, int connectTimeoutInMs = SharedConnections.ConnectTimeoutInMs, int syncTimeoutInMs = SharedConnections.SyncTimeoutInMs)
        {
            this.password = password;
            this.serversUrl = serversUrl;
            this.randomizeExpiration = randomizeExpiration;
            this.connectTimeoutInMs = connectTimeoutInMs;
            this.syncTimeoutInMs = syncTimeoutInMs;
        }

        public void Init()
        {
            redis = SharedConnections.GetConnection(serversUrl, password, connectTimeoutInMs, syncTimeoutInMs);
        }

        /// <summary>
        /// Null or empty keys throw ArgumentNullException. A key above 1024 UTF-8 bytes is replaced
        /// by its base64 hash and returned without normalization. Other keys are normalized with
        /// "_" passed as the replacement.
        /// </summary>
        private string fixKey(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException(nameof(key));

            if (System.Text.Encoding.UTF8.GetByteCount(key) > 1024)
            {
                return Mirinex.Crypto.Hash.ComputeHashToBase64(key);
            }

            return TextUtil.NormalizeToPureTextLower(key, TextUtil.DefaultAllowedCharsRegexForNormalizatedIdentifier, "_");
        }


        /// <inheritdoc />
        public async Task RemoveAsync(string key)
        {
            var db = redis.GetDatabase();
            await db.KeyDeleteAsync(fixKey(key));
        }

        protected virtual string Serialize<T1>(T1 obj)
        {
            try
            {
                if (obj == null)
                    return nullString;
                return JsonSerializer.Serialize<T1>(obj);
            }
            catch (Exception ex)
            {
                Logger.Error("error serialization ", ex);
                return null;
            }
        }

        /// <summary>
        /// GetAsync passes a missing key's value as a null string. The serializer throws on it, and
        /// the catch logs an error and yields default, the same path malformed JSON takes.
        /// </summary>
        protected virtual T1 Deserialize<T1>(string textdata)
        {
            try
            {
                if (textdata == nullString)
                    return default(T1);
                return JsonSerializer.Deserialize<T1>(textdata, jSerOptions);
            }
            catch (Exception ex)
            {
                Logger.Error("V20.FillCacheProvider deserialize error. " + typeof(T1).ToString() + " : " + ex.ToString());
                return default(T1);
            }
        }


        public async Task InsertAsync(string key, T value, TimeSpan expiration)
        {
            // Example: a 1200 s expiration gives mexp 120 and an offset of 60 minus a random value
            // below 120. The stored lifetime is therefore above 1140 s and at most 1260 s.
            if (randomizeExpiration && expiration != TimeSpan.Zero)
            {
                var mexp = expiration.TotalSeconds * 0.1; //max change 10 %
                double changeExp;
                lock (Rnd)
                    changeExp = (mexp * 0.5 - Rnd.NextDouble() * mexp);//change +- half mexp
                expiration = expiration.Add(TimeSpan.FromSeconds(changeExp));
            }

            if (value != null)
            {
                var db = redis.GetDatabase();
                // A zero expiration skipped the randomization above and is stored with 730 days of
                // lifetime.
                if (expiration == TimeSpan.Zero)
                    await db.StringSetAsync(fixKey(key), Serialize(value), TimeSpan.FromDays(365 * 2));
                else
                    await db.StringSetAsync(fixKey(key), Serialize(value), expiration);

            }
            else
            {
                // Nothing is written for a null value, leaving any current entry untouched. The
                // warning goes through BaseCache's logger at debug level.
                BaseCache<T>.Logger.Warning(new LogMessage()
                    .SetMessage("RedisCacheProvider> null value")
                    .SetLevel(PriorityLevel.Debug)
                    .SetCustomKeyValue("objectType", typeof(T).ToString())
                    .SetCustomKeyValue("cache key", key));

            }
        }

        public async Task<bool> ExistsAsync(string key)
        {
            var db = redis.GetDatabase();
            return await db.KeyExistsAsync(fixKey(key));
        }

        public async Task<T> GetAsync(string key)
        {
            var db = redis.GetDatabase();
            RedisValue val = await db.StringGetAsync(fixKey(key));

            return Deserialize<T>(val);
        }
        #region IDisposable Pattern
        /// <summary>
        /// Marks the provider disposed without closing the connection, which SharedConnections
        /// keeps for other providers.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposedValue == false)
            {
                disposedValue = true;
            }
        }

        /// <summary>   
        /// <inheritdoc/>
        /// </summary>   
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }

}
