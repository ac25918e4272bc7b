/*
 * Tests RedisCacheProvider and its async twin directly against Redis. They cover how keys are
 * normalized or hashed, how expirations become TTLs, what Get returns for missing or malformed
 * entries, and what a null insert does. The assertions read Redis through the test connection, so
 * they check what was written, not only what the provider returns.
 */
using System.Security.Cryptography;
using System.Text;

using Xunit;

using static Mirinex.Cache.Redis.Tests.TestRedis;

namespace Mirinex.Cache.Redis.Tests
{
    public class ProviderTests
    {
        static readonly TimeSpan Minute = TimeSpan.FromMinutes(1);

        static RedisCacheProvider<string> NewProvider(bool randomizeExpiration = false)
        {
            var provider = new RedisCacheProvider<string>(Servers, "", randomizeExpiration);
            provider.Init();
            return provider;
        }

        [Fact]
        public void Keys_AreNormalizedHashedWhenLongAndRequired()
        {
            var provider = NewProvider();
            var id = Guid.NewGuid().ToString("N");

            // Lower case turns Ä into ä, which decomposes into a plus a dropped accent, and the
            // space becomes "_", so the expected key is "users_a:" plus the id.
            provider.Insert("Users Ä:" + id, "normal", Minute);
            Assert.Equal("normal", Stored("users_a:" + id));
            Assert.True(provider.Exists("users_a:" + id));

            // 1025 letters plus a 32-digit id exceed 1024 bytes, so the value is expected under
            // the base64 SHA-256 of the key, which is already all lower-case letters and needs no
            // normalizing.
            var longKey = new string('k', 1025) + id;
            provider.Insert(longKey, "long", Minute);
            Assert.Equal("long", Stored(Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(longKey)))));
            Assert.Equal("long", provider.Get(longKey));

            Assert.Throws<ArgumentNullException>(() => provider.Get(null));
            // An empty key is refused like a null one.
            Assert.Throws<ArgumentNullException>(() => provider.Insert("", "x", Minute));
        }

        [Fact]
        public void Expiration_ZeroIsTwoYearsAndRandomizationStaysWithinFivePercent()
        {
            var provider = NewProvider();
            var zero = NewKey("zero");
            provider.Insert(zero, "v", TimeSpan.Zero);
            // Zero is stored as 730 days, and the range leaves room for the time the insert takes.
            Assert.InRange(Db.KeyTimeToLive(zero).Value.TotalDays, 729.9, 730);

            var exact = NewKey("exact");
            provider.Insert(exact, "v", TimeSpan.FromSeconds(600));
            Assert.InRange(Db.KeyTimeToLive(exact).Value.TotalSeconds, 599, 600);

            var randomized = NewProvider(randomizeExpiration: true);
            var lifetimes = Enumerable.Range(0, 5).Select(i =>
            {
                var key = NewKey("random");
                randomized.Insert(key, "v", TimeSpan.FromSeconds(600));
                return Db.KeyTimeToLive(key).Value.TotalSeconds;
            }).ToList();
            // At ±5%, 600 seconds gives 570 to 630; the range adds one second of slack.
            Assert.All(lifetimes, s => Assert.InRange(s, 569, 630));
            // At least one of the five lifetimes must move more than a second away from 600, which
            // shows randomization happened.
            Assert.Contains(lifetimes, s => Math.Abs(s - 600) > 1);
        }

        [Fact]
        public void Get_MissingKeyIsNullAndMalformedJsonIsLoggedAsNull()
        {
            var provider = NewProvider();
            var bad = NewKey("bad");
            Db.StringSet(bad, "{not json");
            // The variable starts non-null, so the Null assertion proves that Get returned null.
            string value = "unset";

            var log = CaptureLog(() =>
            {
                Assert.Null(provider.Get(NewKey("missing")));
                value = provider.Get(bad);
            });

            Assert.Null(value);
            Assert.Contains("deserialize error", log);
        }

        [Fact]
        public void Insert_NullValueWritesNothingAndLogsAWarning()
        {
            var provider = NewProvider();
            var key = NewKey("nullvalue");
            Db.StringSet(key, "\"old\"");

            var log = CaptureLog(() => provider.Insert(key, null, Minute));

            // The old value is untouched, and the Debug line with a "cache key" pair matches
            // Logger.Warning writing at the message's own level.
            Assert.Equal("old", Stored(key));
            Assert.Contains("Mirinex.Cache.Redis [Debug] RedisCacheProvider> null value", log);
            Assert.Contains("cache key=" + key, log);
        }

        [Fact]
        public async Task AsyncProvider_FollowsTheSameKeyAndExpirationRules()
        {
            var provider = new RedisCacheProviderAsync<string>(Servers, "", randomizeExpiration: false);
            provider.Init();
            var id = Guid.NewGuid().ToString("N");

            await provider.InsertAsync("Users Ä:" + id, "normal", TimeSpan.Zero);
            Assert.Equal("normal", Stored("users_a:" + id));
            Assert.InRange(Db.KeyTimeToLive("users_a:" + id).Value.TotalDays, 729.9, 730);
            Assert.True(await provider.ExistsAsync("users_a:" + id));
            Assert.Null(await provider.GetAsync(NewKey("missing")));

            // Removing with a differently cased key deletes the same entry, since both keys
            // normalize to "users_a:" plus the id.
            await provider.RemoveAsync("USERS Ä:" + id);
            Assert.False(Db.KeyExists("users_a:" + id));
            // An empty key fails through the returned task.
            await Assert.ThrowsAsync<ArgumentNullException>(() => provider.GetAsync(""));
        }
    }
}
