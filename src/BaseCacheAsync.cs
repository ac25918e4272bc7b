/*
 * Asynchronous counterpart of BaseCache: the provider and the content delegate are awaited.
 */
namespace Mirinex.Cache.Redis
{
    [Serializable]
    public class BaseCacheAsync<T> where T : class
    {
        protected readonly ICacheProviderAsync<T> provider;
        protected readonly TimeSpan expiration;
        protected readonly string cacheKey;
        protected readonly Func<object, Task<T>> contentFunc;
        protected readonly object parameters;

        public BaseCacheAsync(ICacheProviderAsync<T> provider, TimeSpan expiration, string cacheKey, Func<object, Task<T>> contentFunc, object parameters)
        {
            this.provider = provider;
            this.expiration = expiration;
            // A null key falls back to BaseCache's key from T and the delegate's method, so a sync
            // and an async cache with the same T and method get the same key.
            this.cacheKey = cacheKey ?? BaseCache<T>.DefaultKey(contentFunc);
            this.contentFunc = contentFunc;
            this.parameters = parameters;
            // Init runs here, so the provider is ready before any GetAsync or RemoveAsync.
            provider.Init();
        }

        public async Task<T> GetAsync()
        {
            if (await provider.ExistsAsync(cacheKey))
                return await provider.GetAsync(cacheKey);
            var value = await contentFunc(parameters);
            await provider.InsertAsync(cacheKey, value, expiration);
            return value;
        }

        /// <summary>
        /// Hands back the provider's task without awaiting it, so the caller awaits the removal
        /// itself.
        /// </summary>
        public Task RemoveAsync()
        {
            return provider.RemoveAsync(cacheKey);
        }
    }
}
