/*
 * Stores cache entries in Redis as JSON strings over a connection shared through
 * SharedConnections. Init must run before any other call, because it sets the connection every
 * operation uses. Each key passes through fixKey, which hashes keys longer than 1024 UTF-8 bytes
 * and normalizes the rest. Insert shifts non-zero expirations by up to 5% either way and stores a
 * zero expiration as two years. Get turns a missing or unreadable value into null.
 */
using Mirinex.Log;

using StackExchange.Redis;

using System.Text.Json;

namespace Mirinex.Cache.Redis
{
    public class RedisCacheProvider<T> : ICacheProvider<T> where T : class
    {
        public static Logger Logger = Logger.CreateLogger("Mirinex.CacheAsync.V20.Redis");
        /// <summary>
        /// A fixed seed gives the same sequence of expiration offsets on each process start. Being
        /// static in a generic class, the field is shared by all providers of the same T.
        /// </summary>
        static Random Rnd = new Random(39475);
        /// <summary>
        /// Used only when reading, where property names match regardless of case and public fields
        /// are also filled. Serialize writes with the default options.
        /// </summary>
        internal static JsonSerializerOptions jSerOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            IncludeFields = true,
        };


        /// <summary>
        /// Null until Init runs.
        /// </summary>
        private ConnectionMultiplexer redis;

        readonly int connectTimeoutInMs;
        readonly int syncTimeoutInMs;
        private string[] serversUrl;

        /// <summary>
        /// Marker written for a null object and read back as null.
        /// </summary>
        private const string nullString = "/*null*/";
        private bool disposedValue;
        private bool randomizeExpiration = true;
        string password = "";
        public RedisCacheProvider(string[] serversUrl, string password, bool randomizeExpiration = true, int connectTimeoutInMs = SharedConnections.ConnectTimeoutInMs, int syncTimeoutInMs = SharedConnections.SyncTimeoutInMs)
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
        /// Keys over 1024 UTF-8 bytes return their base64 hash at once, skipping normalization.
        /// Shorter keys go through TextUtil normalization with "_" as the replacement argument.
        /// Null or empty keys throw.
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
        public void Remove(string key)
        {
            var db = redis.GetDatabase();
            db.KeyDelete(fixKey(key));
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
        /// A missing Redis key arrives here as a null string, which JsonSerializer rejects. The
        /// catch logs it and returns default, as it does for malformed JSON.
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


        /// <summary>
        /// Example: 600 s gives mexp 60 and an offset of 30 minus a random value below 60. The
        /// stored lifetime is therefore above 570 s and at most 630 s.
        /// </summary>
        public void Insert(string key, T value, TimeSpan expiration)
        {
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
                // Zero skipped the randomization above and is stored with a two-year lifetime of
                // 730 days.
                if (expiration == TimeSpan.Zero)
                {
                    db.StringSet(fixKey(key), Serialize<T>(value), TimeSpan.FromDays(365 * 2));
                }
                else
                {
                    db.StringSet(fixKey(key), Serialize<T>(value), expiration);
                }

            }
            else
            {
                // A null value is not written, so any existing entry for the key stays in place;
                // only a log entry records it.
                BaseCache<T>.Logger.Warning(new LogMessage()
                    .SetMessage("RedisCacheProvider> null value")
                    .SetLevel(PriorityLevel.Debug)
                    .SetCustomKeyValue("objectType", typeof(T).ToString())
                    .SetCustomKeyValue("cache key", key));

            }
        }

        public bool Exists(string key)
        {
            var db = redis.GetDatabase();
            return db.KeyExists(fixKey(key));
        }

        public T Get(string key)
        {
            var db = redis.GetDatabase();
            RedisValue val = db.StringGet(fixKey(key));

            return Deserialize<T>(val);
        }
        #region IDisposable Pattern
        /// <summary>
        /// Only sets the flag. The shared connection stays open for other providers of the same
        /// servers and password.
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
