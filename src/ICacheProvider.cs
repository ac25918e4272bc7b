/*
 * Storage behind the caches: RedisCacheProvider implements the synchronous interface and
 * RedisCacheProviderAsync the asynchronous one. Init must run before any other member.
 */
namespace Mirinex.Cache.Redis
{
    public interface ICacheProvider<T> : IDisposable
    {
        void Init();
        void Remove(string key);
        void Insert(string key, T value, TimeSpan expiration);
        bool Exists(string key);
        T Get(string key);
    }

    public interface ICacheProviderAsync<T> : IDisposable
    {
        void Init();
        Task RemoveAsync(string key);
        Task InsertAsync(string key, T value, TimeSpan expiration);
        Task<bool> ExistsAsync(string key);
        Task<T> GetAsync(string key);
    }
}
