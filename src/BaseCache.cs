/*
 * Synchronous cache of one value under one key: a read returns the value the provider holds, or
 * calls the content delegate with the parameters, stores its result for the expiration and
 * returns it. Without a cache key, the key is made from T and the delegate's method.
 */
using Mirinex.Log;

namespace Mirinex.Cache.Redis
{
    [Serializable]
    public class BaseCache<T> where T : class
    {
        public static Logger Logger = Logger.CreateLogger("Mirinex.Cache.Redis");

        protected readonly ICacheProvider<T> provider;
        protected readonly TimeSpan expiration;
        protected readonly string cacheKey;
        protected readonly Func<object, T> contentFunc;
        protected readonly object parameters;

        public BaseCache(ICacheProvider<T> provider, TimeSpan expiration, string cacheKey, Func<object, T> contentFunc, object parameters)
        {
            this.provider = provider;
            this.expiration = expiration;
            this.cacheKey = cacheKey ?? DefaultKey(contentFunc);
            this.contentFunc = contentFunc;
            this.parameters = parameters;
            provider.Init();
        }

        /// <summary>
        /// Example: T Profile filled by a lambda in class Loader gives
        /// "Profile|Loader.&lt;Load&gt;b__0_0", which the provider then normalizes.
        /// </summary>
        internal static string DefaultKey(Delegate contentFunc)
        {
            return typeof(T).FullName + "|" + contentFunc.Method.DeclaringType?.FullName + "." + contentFunc.Method.Name;
        }

        public T Get()
        {
            if (provider.Exists(cacheKey))
                return provider.Get(cacheKey);
            var value = contentFunc(parameters);
            provider.Insert(cacheKey, value, expiration);
            return value;
        }

        public void Remove()
        {
            provider.Remove(cacheKey);
        }
    }
}
