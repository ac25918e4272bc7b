/*
 * A BaseCache that refreshes its own entry: every expiration a timer calls the content delegate
 * again and writes the new value, so readers see it without a remove. The timer is armed again
 * only when a refresh ends, so slow refreshes never pile up on the thread pool. A failed refresh
 * is logged and the next one is tried on schedule. A zero expiration starts no timer.
 */
namespace Mirinex.Cache.Redis
{
    [Serializable]
    public class AutoUpdatebleCache<T> : BaseCache<T> where T : class
    {
        readonly Timer timer;

        public AutoUpdatebleCache(ICacheProvider<T> provider, TimeSpan expiration, string cacheKey, Func<object, T> contentFunc, object parameters)
            : base(provider, expiration, cacheKey, contentFunc, parameters)
        {
            if (expiration > TimeSpan.Zero)
            {
                timer = new Timer(_ => refresh(), null, Timeout.Infinite, Timeout.Infinite);
                timer.Change(expiration, Timeout.InfiniteTimeSpan);
            }
        }

        void refresh()
        {
            try
            {
                provider.Insert(cacheKey, contentFunc(parameters), expiration);
            }
            catch (Exception ex)
            {
                Logger.Error("AutoUpdatebleCache> refresh failed for " + cacheKey, ex);
            }
            finally
            {
                timer.Change(expiration, Timeout.InfiniteTimeSpan);
            }
        }
    }
}
