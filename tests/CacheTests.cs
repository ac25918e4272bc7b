/*
 * Tests the single-value caches against a live Redis. A hit must come from Redis rather than from
 * a second delegate call, and Remove must force a refill. Caches built without a key must not
 * collide. The self-refreshing cache must rewrite its entry on a timer and keep going after a
 * failed refresh. Each test uses NewKey or removes its keys first, so leftovers from earlier runs
 * can't make an assertion pass.
 */
using Xunit;

using static Mirinex.Cache.Redis.Tests.TestRedis;

namespace Mirinex.Cache.Redis.Tests
{
    public class CacheTests
    {
        static readonly TimeSpan Minute = TimeSpan.FromMinutes(1);

        [Fact]
        public void Cache_StoresJsonServesItAgainAndRefillsAfterRemove()
        {
            var key = NewKey("cache");
            int calls = 0;
            var cache = new Cache<string>(Minute, key, o => "value" + ++calls, Servers, "", "", "");

            Assert.Equal("value1", cache.Get());
            // The value is stored as JSON, so a string keeps its quotes in Redis.
            Assert.Equal("\"value1\"", (string)Db.StringGet(key));
            Assert.Equal("value1", cache.Get());
            // A second instance whose delegate throws still reads "value1", which proves the hit
            // comes from Redis and not from the first instance.
            var other = new Cache<string>(Minute, key, o => throw new InvalidOperationException("not called"), Servers, "", "", "");
            Assert.Equal("value1", other.Get());
            Assert.Equal(1, calls);

            cache.Remove();
            Assert.Equal("value2", cache.Get());
        }

        [Fact]
        public async Task CacheAsync_StoresJsonServesItAgainAndRefillsAfterRemove()
        {
            var key = NewKey("cacheasync");
            int calls = 0;
            var cache = new CacheAsync<string>(Minute, key, o => Task.FromResult("value" + ++calls), Servers, "", "", "");

            Assert.Equal("value1", await cache.GetAsync());
            Assert.Equal("\"value1\"", (string)Db.StringGet(key));
            Assert.Equal("value1", await cache.GetAsync());
            Assert.Equal(1, calls);

            await cache.RemoveAsync();
            Assert.Equal("value2", await cache.GetAsync());
        }

        [Fact]
        public async Task CachesWithoutKey_DoNotShareAnEntryAcrossDelegates()
        {
            // Without a key, each cache's key comes from its lambda's method, which stays the same
            // between runs, so the removes below clear values left by earlier runs.
            var first = new Cache<string>(Minute, o => "first", Servers, "", "", "");
            var second = new Cache<string>(Minute, o => "second", Servers, "", "", "");
            var firstAsync = new CacheAsync<string>(Minute, o => Task.FromResult("third"), Servers, "", "", "");
            first.Remove();
            second.Remove();
            await firstAsync.RemoveAsync();

            Assert.Equal("first", first.Get());
            Assert.Equal("second", second.Get());
            Assert.Equal("third", await firstAsync.GetAsync());
        }

        [Fact]
        public void AutoUpdateRedisCache_RefreshesItsValueInTheBackground()
        {
            int calls = 0;
            var key = NewKey("auto");
            // Interlocked is needed because the timer calls the delegate on a pool thread while
            // the test thread reads.
            var cache = new AutoUpdateRedisCache<string>(TimeSpan.FromSeconds(1), key, o => Interlocked.Increment(ref calls).ToString(), Servers, "");

            Assert.Equal("1", cache.Get());
            // Only the cache's own timer writes after the first read, so a newer value in Redis
            // proves the background refresh.
            Assert.True(WaitFor(() => Stored(key) is string v && v != "1"));
        }

        [Fact]
        public void AutoUpdateRedisCache_LogsAFailedRefreshAndGoesOn()
        {
            int calls = 0;
            var key = NewKey("autofail");
            // The first value is stored beforehand, so only the timer calls the delegate and its
            // second call is always a refresh, however slow the first read is.
            Db.StringSet(key, "\"1\"");
            var log = CaptureLog(() =>
            {
                var cache = new AutoUpdateRedisCache<string>(TimeSpan.FromMilliseconds(300), key,
                    o => Interlocked.Increment(ref calls) == 2 ? throw new InvalidOperationException("refresh broke") : calls.ToString(), Servers, "");
                Assert.Equal("1", cache.Get());
                // Call 2 throws, so a stored value of 3 or more means the timer was armed again
                // after the failure and the next refresh succeeded.
                Assert.True(WaitFor(() => int.TryParse(Stored(key), out var n) && n >= 3));
            });

            Assert.Contains("refresh broke", log);
        }
    }
}
